/*
 * Enums for game setup: match mode, best-of series length, timed and training durations, team
 * sizes and the global mode. Five of the eight start with a None or NoTime member at 0, which is
 * the value a default-initialised field takes.
 */
using UnityEngine;

namespace JalmeVia.GameManagement
{
    public enum EBestOutOf
    {
       None         = 0,
       /// <summary>
       /// Value n stands for n+1 wins out of 2n+1 games, so 1 gives 2 of 3 and 3 gives 4 of 7.
       /// </summary>
       Best2OutOf3  = 1,
       Best3OutOf5  = 2,
       Best4OutOf7  = 3,
    }

    public enum EGameMode
    {
        Training,
        Multiplayer
    }

    public enum EGlobalGameMode
    {
        None,
        OpenPlay,
        Training,
        Multiplayer
    }

    public enum EMatchConfiguration
    {
        /// <summary>
        /// The members after None count up from 1, so Match1V1 is 1 and Match3V2 is 9.
        /// </summary>
        None = 0,

        //1 vs 1  
        Match1V1 ,

        //2 vs 2
        Match2V2 ,

        //3 vs 3  
        Match3V3 ,

        //1 vs 2  
        Match1V2 ,

        //1 vs 3
        Match1V3 ,

        //2 vs 1          
        Match2V1 ,

        //3 vs 1
        Match3V1 ,

        //2 vs 3
        Match2V3 ,

        //3 vs 2
        Match3V2 ,
    }

    public enum EMatchMode
    {
        TimedGame = 0,
        BestOf = 1
    }

    public enum ETimedGameTime
    {
        NoTime        = 0,
        Timed5Min     = 1,
        Timed10Min    = 2,
        Timed15Min    = 3
    }

    public enum ETrainingMode
    {
        OpenPlay         = 0,
        MostGoalsInTime  = 1
    }
    
    public enum ETrainingTime
    {
        NoTime           = 0,
        Training5Min     = 1,
        Training10Min    = 2,
        Training15Min    = 3
    }
}
