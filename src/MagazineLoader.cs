using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 씬 전환 시 다음 씬 이름을 static으로 전달하는 헬퍼.
/// "MagazineLoadingScene"을 Build Settings에 등록해야 합니다.
///
/// 사용법:
///   MagazineLoader.LoadWithAnimation("ShootingScene_Transition");
/// </summary>
public static class MagazineLoader
{
    public static string TargetScene { get; private set; }

    public static void LoadWithAnimation(string sceneName)
    {
        // TargetScene is stored before the load so the loading scene can read it after the switch.
        // It persists until the next call.
        TargetScene = sceneName;
        // The loading scene must be in the build settings, or LoadScene fails.
        SceneManager.LoadScene("MagazineLoadingScene");
    }
}
