/*
 * Holds celebration moves as lists of wheel-power steps and plays them on the connected car. A
 * running move lives in a coroutine whose handle, mMove, is non-null only while it runs; stopping
 * or finishing clears it and sends zero power to both wheels.
 */
using System;
using System.Collections;
using GarraRel.Bluetooth.Device;
using JalmeVia.Bluetooth.Commands;
using UnityEngine;

namespace JalmeVia.CarMoves
{
    /// <summary>
    /// A celebration move: wheel powers the car drives in turn, each for its time.
    /// </summary>
    public class SOCarMove : ScriptableObject
    {
        [Serializable]
        public struct SStep
        {
            public float m_LeftPower;
            public float m_RightPower;
            public float m_Duration;
        }

        public int m_Id;
        public string m_Name;
        public Sprite m_Icon;
        public SStep[] m_Steps = new SStep[0];
    }

    /// <summary>
    /// Drives the connected car through a move, then stops it.
    /// </summary>
    public class CarMoveRunner : MonoBehaviour
    {
        private Coroutine mMove;

        public bool IsRunningCarMove => mMove != null;

        public void StartMove(SOCarMove aMove)
        {
            // Starting a new move first cancels any running one, stopping the car before the new
            // steps begin.
            StopMove();
            if (aMove != null)
                mMove = StartCoroutine(Run(aMove));
        }

        public void StopMove()
        {
            if (mMove == null)
                return;
            StopCoroutine(mMove);
            mMove = null;
            Drive(0f, 0f);
        }

        private IEnumerator Run(SOCarMove aMove)
        {
            foreach (SOCarMove.SStep lStep in aMove.m_Steps)
            {
                Drive(lStep.m_LeftPower, lStep.m_RightPower);
                yield return new WaitForSeconds(lStep.m_Duration);
            }
            // Cleared first, so IsRunningCarMove is already false once the last step's time has
            // passed.
            mMove = null;
            Drive(0f, 0f);
        }

        private void Drive(float aLeftPower, float aRightPower)
        {
            // With no connected car or robot, the command is silently dropped.
            DeviceManager.Instance.ConnectedDevice?.Robot?.SendCommand(new DirectDriveCommand { LeftPower = aLeftPower, RightPower = aRightPower });
        }
    }
}
