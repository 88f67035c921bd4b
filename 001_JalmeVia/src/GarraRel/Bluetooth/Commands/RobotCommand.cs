namespace GarraRel.Bluetooth.Commands
{
    /// <summary>
    /// A packet for the car. UpdatePayload rebuilds its bytes from the command's current values.
    /// </summary>
    public abstract class RobotCommand
    {
        private byte[] mPayload = new byte[0];

        public byte[] Payload
        {
            get { return mPayload; }
        }

        public void UpdatePayload()
        {
            mPayload = UpdatePayloadInternal(mPayload);
        }

        /// <summary>
        /// Gets the previous bytes and returns the new ones, resized as the packet needs.
        /// </summary>
        protected abstract byte[] UpdatePayloadInternal(byte[] aBuffer);
    }
}
