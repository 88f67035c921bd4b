/*
 * Holds one optional callback per EStateAction value in an array sized by EStateAction.Count, and
 * runs the callback at an index when asked.
 */
using System;

namespace GarraRel
{
    internal class StateObject
    {
        #region Callbacks

        private int m_ActionCount;
        private Action[] m_Actions;

        #endregion

        #region Constructor

        public StateObject()
        {
            m_ActionCount = Convert.ToInt32(EStateAction.Count);
            m_Actions = new Action[m_ActionCount];
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Takes the raw action index; an empty slot does nothing, while an index outside 0 to
        /// Count - 1 throws IndexOutOfRangeException.
        /// </summary>
        public void Invoke(int aIndex)
        {
            if (m_Actions[aIndex] != null)
                m_Actions[aIndex]();
        }

        public void RemoveAction(EStateAction aAction)
        {
            int lStateAction = Convert.ToInt32(aAction);
            m_Actions[lStateAction] = null;
        }

        public void SetAction(EStateAction aAction, Action aCallback)
        {
            int lStateAction = Convert.ToInt32(aAction);
            m_Actions[lStateAction] = aCallback;
        }

        #endregion
    }
}
