/*
 * Screen contract that extends IActivatable with an id, history mode, parameters, lifecycle and
 * interaction flags, plus show, hide and back requests.
 */
using GarraRel.Utility.Interfaces;

namespace ToolkitUI.ScreenManagement
{
    public interface IBaseScreen: IActivatable
    {
        EScreen ScreenId { get; }

        EScreenHistory History { get; }

        object Parameters { get; }

        bool IsInitialized { get; }

        bool IsDestroyed { get; }
    
        bool IsInteractable { get; }

        bool IsInteractableLocked { get; }

        void Show();

        void Hide();

        void SetDestroyed();

        void SetInteractable( bool aInteractable );

        /// <summary>
        /// A separate lock flag sits beside the interactable flag, each with its own setter and
        /// getter.
        /// </summary>
        void SetInteractableLocked( bool aLocked );

        bool HideRequested();

        bool BackRequested();
        
        bool ApplicationBackRequested();
    }
}
