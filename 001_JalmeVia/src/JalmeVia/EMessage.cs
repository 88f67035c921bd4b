/*
 * Tutorial message ids, with None at 0 and the rest numbered from 1.
 */
namespace JalmeVia
{
    public enum EMessage
    {
        None = 0,

        TreasureHuntTutorial,
        GarageTutorial,
        AvatarTutorial,

        RaceGoldTrophiesTutorial,
        SurvivalGoldTrophiesTutorial,
        
        RcDrivingTutorial,
    }
}
