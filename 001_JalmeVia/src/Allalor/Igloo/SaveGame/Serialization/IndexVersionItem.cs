/*
 * Declares the save-game binary serialization contract: ISerializable<T> reads a T from a
 * BinaryReader given a version number, writes itself to a BinaryWriter and reports its current
 * version, while two small structs pair a Type or an index with a version.
 */
using System;
using System.IO;

namespace Allalor.Igloo.SaveGame.Serialization
{
    //------------------------------------------
    public struct TypeVersionItem
    {
        public Type Type;
        public int Version;
    };

    //------------------------------------------
    public struct IndexVersionItem
    {
        public int Index;
        public int Version;
    };
    //------------------------------------------

    //------------------------------------------
    public interface ISerializable<T>
    {
        //------------------------------------------
        T ReadBinary(BinaryReader aBinReader, int aVersion);

        //------------------------------------------
        void WriteBinary(BinaryWriter aBinWriter);

        //------------------------------------------
        int CurVersion { get; }
        //------------------------------------------
    };
    //------------------------------------------
}
