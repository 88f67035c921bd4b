/// <summary>
/// The waiting popup, apart because its Leave button needs the game management.
/// </summary>
public static partial class PopupHelper
{
    public static void PromptGenericWaitingPopup(EScreen aScreenId, string aTitleLocId, string aMessageLocId, bool aShowLeave = true, PopupOpenBehaviour aOpenBehaviour = PopupOpenBehaviour.Replace)
    {
        Open(aScreenId, new PopupGenericWaiting.SPopupConfig
        {
            mTitleLocId = aTitleLocId,
            mMessageLocId = aMessageLocId,
            mHideLeave = !aShowLeave,
        }, aOpenBehaviour);
    }
}
