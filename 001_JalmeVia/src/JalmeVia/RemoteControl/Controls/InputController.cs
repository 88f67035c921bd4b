using System;
using System.Collections.Generic;
using System.Linq;
using GarraRel.Bluetooth.Device;
using JalmeVia.Bluetooth.Commands;
using JalmeVia.Bluetooth.Controllers;
using JalmeVia.GameManagement;
using UnityEngine;

namespace JalmeVia.RemoteControl.Controls
{
    /// <summary>
    /// How one action of the controls drives the car: its share of the power.
    /// </summary>
    [Serializable]
    public struct SInputControlConfiguration
    {
        public EInputControlAction m_Action;
        public float m_PowerScale;
    }

    /// <summary>
    /// A control on the screen, giving actions values from -1 to 1.
    /// </summary>
    public abstract class BaseInputControl : MonoBehaviour
    {
        public abstract float GetValue(EInputControlAction aAction);
    }

    /// <summary>
    /// The joystick: up and down is the throttle, left and right the steering.
    /// </summary>
    public class JoystickInputControl : BaseInputControl
    {
        public Vector2 Position { get; set; }

        public override float GetValue(EInputControlAction aAction)
        {
            return aAction == EInputControlAction.Throttle ? Position.y : aAction == EInputControlAction.Steering ? Position.x : 0f;
        }
    }

    /// <summary>
    /// A button that, held, pushes one action one way.
    /// </summary>
    public class ButtonInputControl : BaseInputControl
    {
        public EInputControlAction m_Action;
        public float m_Value = 1f;

        public bool IsHeld { get; set; }

        public override float GetValue(EInputControlAction aAction)
        {
            return IsHeld && aAction == m_Action ? m_Value : 0f;
        }
    }

    /// <summary>
    /// The car's controls for each speed.
    /// </summary>
    public class SOCarControls : ScriptableObject
    {
        [Serializable]
        public struct SControlInputScheme
        {
            public EControlSpeed m_Speed;
            public SInputControlConfiguration[] m_ControlConfigurations;
            public float m_OverallPowerScale;
        }

        public SControlInputScheme[] m_ControlSchemes = new SControlInputScheme[0];

        public SControlInputScheme GetControlScheme(EControlSpeed aSpeed)
        {
            return Array.Find(m_ControlSchemes, s => s.m_Speed == aSpeed);
        }
    }

    /// <summary>
    /// Turns the controls into the car's wheel powers: the throttle drives both wheels, the
    /// steering one against the other, each action scaled by its configuration and all by the
    /// speed (and its override). Values under the minimum movement count as none. The powers go
    /// to the car often while it drives, seldom at rest, and not while a celebration move runs.
    /// </summary>
    public class InputController : MonoBehaviour
    {
        private BaseInputControl[] mControls = new BaseInputControl[0];
        private SInputControlConfiguration[] mConfigurations = new SInputControlConfiguration[0];
        private readonly Dictionary<EInputControlAction, float> mOverrides = new Dictionary<EInputControlAction, float>();
        private readonly DirectDriveCommand mDrive = new DirectDriveCommand();
        private float mMinimumMovement;
        private float mSpeedScale = 1f;
        private float mSpeedOverride = 1f;
        private bool mControlsEnabled;
        private float mNextBroadcast;

        public void SetMinimumMovementValue(float aValue)
        {
            mMinimumMovement = aValue;
        }

        public void SetControllerLayoutMode(InputControllerLayoutMode aMode, BaseInputControl[] aControls, SInputControlConfiguration[] aConfigurations)
        {
            mControls = aControls ?? new BaseInputControl[0];
            mConfigurations = aConfigurations ?? new SInputControlConfiguration[0];
        }

        public void SetControlSpeed(float aScale, SInputControlConfiguration[] aConfigurations)
        {
            mSpeedScale = aScale;
            mConfigurations = aConfigurations ?? new SInputControlConfiguration[0];
        }

        public void SetControlsEnabled(bool aEnabled)
        {
            mControlsEnabled = aEnabled;
        }

        public void SetSpeedOverride(float aScale)
        {
            mSpeedOverride = aScale;
        }

        public void RestoreSpeed()
        {
            mSpeedOverride = 1f;
        }

        public void OverrideInputValue(EInputControlAction aAction, float aValue)
        {
            mOverrides[aAction] = aValue;
        }

        public void ResetInputValueOverride(EInputControlAction aAction)
        {
            mOverrides.Remove(aAction);
        }

        private float GetValue(EInputControlAction aAction)
        {
            if (!mControlsEnabled)
                return 0f;
            if (!mOverrides.TryGetValue(aAction, out float lValue))
                lValue = Mathf.Clamp(mControls.Sum(c => c.GetValue(aAction)), -1f, 1f);
            if (Mathf.Abs(lValue) < mMinimumMovement)
                return 0f;
            int lIndex = Array.FindIndex(mConfigurations, c => c.m_Action == aAction);
            return lIndex < 0 ? lValue : lValue * mConfigurations[lIndex].m_PowerScale;
        }

        private void Update()
        {
            float lThrottle = GetValue(EInputControlAction.Throttle);
            float lSteering = GetValue(EInputControlAction.Steering);
            float lScale = mSpeedScale * mSpeedOverride;
            mDrive.LeftPower = Mathf.Clamp((lThrottle + lSteering) * lScale, -1f, 1f);
            mDrive.RightPower = Mathf.Clamp((lThrottle - lSteering) * lScale, -1f, 1f);
            bool lMoving = mDrive.LeftPower != 0f || mDrive.RightPower != 0f;
            if (GameManager.Instance.CarMoveRunner.IsRunningCarMove || (Time.time < mNextBroadcast && lMoving == !DirectDriveCommand.IsPowerZero))
                return;
            mNextBroadcast = Time.time + (lMoving ? DirectDriveCommand.BROADCAST_INTERVAL_FAST : DirectDriveCommand.BROADCAST_INTERVAL_SLOW);
            DeviceManager.Instance.ConnectedDevice?.Robot?.SendCommand(mDrive);
        }
    }
}
