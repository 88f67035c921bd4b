using System;
using System.Collections;
using System.Collections.Generic;

namespace ToolkitUI.ScreenManagement
{
    public class ScreenCommand
    {
        public enum EScreenCommand
        {
            Show,
            Hide
        }

        public EScreenCommand mCommand;
        public EScreen mScreenId;
        public BaseScreen mScreen;
    }

    /// <summary>
    /// Runs show and hide commands in the order they were sent, one frame after. In a group, the
    /// commands wait until every screen shown in the group exists, then go out together in the
    /// order they were asked for.
    /// </summary>
    public class ScreenCommandControl
    {
        private readonly Queue<ScreenCommand> mQueue = new Queue<ScreenCommand>();
        private readonly List<ScreenCommand> mPending = new List<ScreenCommand>();

        public event Action<BaseScreen> OnCommandShow;
        public event Action<BaseScreen> OnCommandHide;

        public bool InTransition
        {
            get { return mQueue.Count > 0; }
        }

        public bool IsGrouping { get; private set; }

        public void BeginGroup()
        {
            IsGrouping = true;
        }

        public void EndGroup()
        {
            IsGrouping = false;
        }

        /// <summary>
        /// A show is added without its screen, which FillPendingCommand gives it once created.
        /// </summary>
        public void PendingCommand(ScreenCommand.EScreenCommand aCommand, EScreen aScreenId, BaseScreen aScreen)
        {
            mPending.Add(new ScreenCommand { mCommand = aCommand, mScreenId = aScreenId, mScreen = aScreen });
        }

        public void FillPendingCommand(ScreenCommand.EScreenCommand aCommand, BaseScreen aScreen)
        {
            ScreenCommand lCommand = mPending.Find(c => c.mCommand == aCommand && c.mScreen == null && c.mScreenId == aScreen.ScreenId);
            if (lCommand != null)
                lCommand.mScreen = aScreen;
        }

        public IEnumerator SendPending()
        {
            while (mPending.Exists(c => c.mScreen == null))
                yield return null;
            foreach (ScreenCommand lCommand in mPending)
                mQueue.Enqueue(lCommand);
            mPending.Clear();
        }

        public void SendCommand(ScreenCommand.EScreenCommand aCommand, BaseScreen aScreen)
        {
            mQueue.Enqueue(new ScreenCommand { mCommand = aCommand, mScreenId = aScreen.ScreenId, mScreen = aScreen });
        }

        public void ProcessCommand()
        {
            while (mQueue.Count > 0)
            {
                ScreenCommand lCommand = mQueue.Dequeue();
                if (lCommand.mCommand == ScreenCommand.EScreenCommand.Show)
                    OnCommandShow?.Invoke(lCommand.mScreen);
                else
                    OnCommandHide?.Invoke(lCommand.mScreen);
            }
        }
    }
}
