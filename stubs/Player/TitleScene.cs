// Stand-in for the game's TitleScene: the Game object, which starts everything.
using JalmeVia;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    public static partial class PlayerHost
    {
        static partial void RegisterTitleScene()
        {
            SceneManager.RegisterBuilder("TitleScene", () => new GameObject("Game").AddComponent<Game>());
        }
    }
}
