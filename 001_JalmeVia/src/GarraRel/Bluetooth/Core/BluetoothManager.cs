using System;
using System.Collections.Generic;

namespace GarraRel.Bluetooth.Core
{
    /// <summary>
    /// Owns the platform bridge, runs it every frame and hands each changed characteristic's bytes
    /// to the handler registered for it.
    /// </summary>
    public class BluetoothManager : MonoSingleton<BluetoothManager>
    {
        private BLE mBLE;
        private readonly Dictionary<string, Action<byte[]>> mCharacteristicHandlers = new Dictionary<string, Action<byte[]>>();

        public BLE GetBLE()
        {
            return mBLE ?? (mBLE = new BLE());
        }

        /// <summary>
        /// Starts the bridge. The cars that use MCPP authenticate through it; which car to connect
        /// to stays the caller's choice, so bShouldAutoConnect asks the bridge for nothing more.
        /// </summary>
        public void InitializeConnection(bool bShouldAutoConnect)
        {
            GetBLE().CharacteristicChanged -= OnCharacteristicChanged;
            mBLE.CharacteristicChanged += OnCharacteristicChanged;
            mBLE.Init(true);
        }

        /// <summary>
        /// One handler per characteristic: registering again replaces it.
        /// </summary>
        public void RegisterCharacteristicChangedHandler(string aCharacteristicUuid, Action<byte[]> aHandler)
        {
            mCharacteristicHandlers[aCharacteristicUuid] = aHandler;
        }

        private void Update()
        {
            mBLE?.Update();
        }

        private void OnDestroy()
        {
            mBLE?.Close();
        }

        private void OnCharacteristicChanged(string aAddress, string aCharacteristicUuid, byte[] aData)
        {
            if (mCharacteristicHandlers.TryGetValue(aCharacteristicUuid, out Action<byte[]> lHandler))
                lHandler(aData);
        }
    }
}
