/*
 * A central list of audio identifiers as string constants, so callers can name sounds by constant
 * instead of repeating literals. The cues cover boost, match countdown, goals, basic UI feedback,
 * time warnings, and match win or lose, followed by the music tracks.
 */
namespace ToolkitAudio
{
    public static class Sound 
    {
		/// <summary>
		/// Each non-music value repeats its constant's name exactly, so a renamed constant and its
		/// string have to change together.
		/// </summary>
		public const string RL_Boost_Standard_Start_ForCalvirel = "RL_Boost_Standard_Start_ForCalvirel";

		public const string RL_Counters_EndCounter = "RL_Counters_EndCounter";
		public const string RL_Counters_StartCount  = "RL_Counters_StartCount";
		public const string RL_Counters_StartCount_Go = "RL_Counters_StartCount_Go";

		public const string RL_GoalExplode_ForCalvirel = "RL_GoalExplode_ForCalvirel";
		public const string RL_GoalHorn_ForCalvirel = "RL_GoalHorn_ForCalvirel";

		public const string RL_UI_Basic_CantDo_ForCalvirel = "RL_UI_Basic_CantDo_ForCalvirel";
		public const string RL_UI_Basic_Back_ForCalvirel = "RL_UI_Basic_Back_ForCalvirel";
        public const string RL_UI_Basic_Confirm_ForCalvirel = "RL_UI_Basic_Confirm_ForCalvirel";
		public const string RL_UI_Basic_Hover_ForCalvirel = "RL_UI_Basic_Hover_ForCalvirel";
		public const string RL_UI_Basic_Select_ForCalvirel = "RL_UI_Basic_Select_ForCalvirel";
		public const string RL_UI_Basic_Controls_ForCalvirel = "RL_UI_Basic_Controls_ForCalvirel";

		/// <summary>
		/// Warnings for 60 and 30 seconds remaining and for overtime.
		/// </summary>
		public const string RL_Warning_30secondsRemain  = "RL_Warning_30secondsRemain";
		public const string RL_Warning_60secondsRemain  = "RL_Warning_60secondsRemain";
		public const string RL_Warning_Overtime  = "RL_Warning_Overtime";

		public const string RL_UI_StatEvent_GameLose_ForCalvirel = "RL_UI_StatEvent_GameLose_ForCalvirel";  
		public const string RL_UI_StatEvent_GameWin_ForCalvirel = "RL_UI_StatEvent_GameWin_ForCalvirel";   

		/// <summary>
		/// Music values are track names rather than copies of the constant name; every one after
		/// this first starts with a two-digit number from 02 to 11.
		/// </summary>
		public const string RL_MusicFirework = "Hollywood Principle - Firework"; 
        public const string RL_MusicAngelWings = "02_AngelWings";
        public const string RL_MusicDarkness = "03_Darkness";
        public const string RL_MusicFlyingForever = "04_FlyingForever";
		public const string RL_MusicICanBe = "05_ICanBe";
        public const string RL_MusicInMyDreams = "06_InMyDreams";
        public const string RL_MusicLacuna = "07_Lacuna";
		public const string RL_MusicLoveThruTheNight = "08_LoveThruTheNight";
        public const string RL_MusicSeeingWhatsNext = "09_SeeingWhatsNext";
        public const string RL_MusicWeSpeakChinese = "10_WeSpeakChinese";
        public const string RL_MusicWhiplash = "11_Whiplash";
	}
}
