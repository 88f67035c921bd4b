using System.Collections.Generic;

namespace ToolkitUI.ScreenManagement
{
    /// <summary>
    /// The screens to go back to, newest on top, each with the parameters it was shown with.
    /// </summary>
    public class ScreenHistory
    {
        public struct SScreenInfo
        {
            public EScreen mScreenId;
            public object mScreenParameters;
        }

        private readonly List<SScreenInfo> mStack = new List<SScreenInfo>();

        /// <summary>
        /// The screen's own history mode says what happens: None keeps the history, Register
        /// pushes the screen, Clear empties the history and ClearAndRegister makes the screen its
        /// root.
        /// </summary>
        public void Register(IBaseScreen aScreen, object aParameters)
        {
            if (aScreen.History == EScreenHistory.Clear || aScreen.History == EScreenHistory.ClearAndRegister)
                mStack.Clear();
            if (aScreen.History == EScreenHistory.Register || aScreen.History == EScreenHistory.ClearAndRegister)
                mStack.Add(new SScreenInfo { mScreenId = aScreen.ScreenId, mScreenParameters = aParameters });
        }

        public bool HaveHistory()
        {
            return mStack.Count > 0;
        }

        /// <summary>
        /// The newest entry, left in place; default when there is none.
        /// </summary>
        public SScreenInfo Back()
        {
            return mStack.Count > 0 ? mStack[mStack.Count - 1] : default(SScreenInfo);
        }

        public void Unregister()
        {
            if (mStack.Count > 0)
                mStack.RemoveAt(mStack.Count - 1);
        }

        /// <summary>
        /// Drops the entries above the newest one of that screen, which stays on top. Without one,
        /// the history ends up empty.
        /// </summary>
        public void PopUntil(EScreen aScreenId)
        {
            while (mStack.Count > 0 && mStack[mStack.Count - 1].mScreenId != aScreenId)
                mStack.RemoveAt(mStack.Count - 1);
        }
    }
}
