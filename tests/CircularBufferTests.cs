/*
 * Checks a growable byte ring. Acquire hands out a slice of its backing array to copy into, and
 * Release takes bytes out one at a time; Count and Remaining report how full it is.
 */
using GarraRel.Bluetooth;
using Xunit;

public class CircularBufferTests
{
    /// <summary>
    /// Copies in as many passes as Acquire needs, since each call may grant fewer bytes than asked;
    /// the loop ends once the granted lengths add up to the whole input.
    /// </summary>
    static void Write(CircularBuffer aBuffer, params byte[] aBytes)
    {
        int lOffset = 0;
        while (lOffset < aBytes.Length)
        {
            aBuffer.Acquire(aBytes.Length - lOffset, out byte[] lTarget, out int lPosition, out int lLength);
            System.Array.Copy(aBytes, lOffset, lTarget, lPosition, lLength);
            lOffset += lLength;
        }
    }

    [Fact]
    public void BytesComeOutInOrderAcrossTheWrap()
    {
        var lBuffer = new CircularBuffer(8);
        Write(lBuffer, 1, 2, 3, 4, 5);
        Assert.Equal(new byte[] { 1, 2, 3 }, new[] { lBuffer.Release(), lBuffer.Release(), lBuffer.Release() });

        // Bytes 4 and 5 sit at positions 3 and 4, so writing starts at 5 with only three slots
        // before the end of the 8-byte array: 6, 7 and 8 fill them and 9 wraps to the front.
        Write(lBuffer, 6, 7, 8, 9);

        Assert.Equal(6, lBuffer.Count);
        Assert.Equal(new byte[] { 4, 5, 6, 7, 8, 9 }, new[] { lBuffer.Release(), lBuffer.Release(), lBuffer.Release(), lBuffer.Release(), lBuffer.Release(), lBuffer.Release() });
        Assert.Equal(0, lBuffer.Count);
    }

    [Fact]
    public void ARequestThatDoesNotFitGrowsTheBufferAndKeepsWhatItHeld()
    {
        var lBuffer = new CircularBuffer(4);
        Write(lBuffer, 1, 2, 3);
        lBuffer.Release();

        // Two bytes are held and three more are asked for, 5 in all against a capacity of 4, so
        // this write must grow the buffer; the expected Remaining is 4 + 3 * 2 - 5 = 5.
        Write(lBuffer, 4, 5, 6);

        Assert.Equal(5, lBuffer.Count);
        Assert.Equal(4 + 3 * 2 - 5, lBuffer.Remaining);
        Assert.Equal(new byte[] { 2, 3, 4, 5, 6 }, new[] { lBuffer.Release(), lBuffer.Release(), lBuffer.Release(), lBuffer.Release(), lBuffer.Release() });
    }
}
