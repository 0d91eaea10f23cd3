using UnityEngine;
using System;
using EasyMobile;

public class AsyncCloudSaver : MonoBehaviour {
  private static AsyncCloudSaver s_instance = null;

  public static void RequestToSave(string saveFileName, byte[] bytesToSave) {
    // Check instance appeared already
    if (s_instance != null) {
      Debug.LogWarning("[AsyncCloudSave::RequestToSave]Already requested");
      return;
    }

    // Instantiate and initialize
    GameObject saverObject = new GameObject("AsyncCloudSaver");
    AsyncCloudSaver script = saverObject.AddComponent<AsyncCloudSaver>();
    // This is set before Save starts, so a request that arrives while the open or write callback
    // is pending sees it and is refused.
    s_instance = script;
    script.Save(saveFileName, bytesToSave);
  }

	/// <summary>
	/// Start runs after RequestToSave has already called Save. From then on, the object survives
	/// scene loads while the cloud callbacks are still pending.
	/// </summary>
	void Start () {
    // Keep this object alive across scene loads
    GameObject.DontDestroyOnLoad(this.gameObject);
  }

  // Save to cloud
  public void Save(string saveFileName, byte[] bytesToSave) {
    // Every outcome ends by destroying this object: an open error, a file that did not open, a
    // write error, or success. The saver lasts for one save only.
    DoActionOnCloudOpened(saveFileName, (SavedGame savedGame, string errorOnOpen) => {
      if (!string.IsNullOrEmpty(errorOnOpen)) {
        Debug.LogError("[AsyncCloudSave::Save]" + errorOnOpen);
        Destroy(this.gameObject);
        return;
      }

      if (!savedGame.IsOpen) {
        Debug.LogError("[AsyncCloudSave::Save]Opening file failed in cloud");
        Destroy(this.gameObject);
        return;
      }

      // Saved game file is opened
      GameServices.SavedGames.WriteSavedGameData(savedGame, bytesToSave, (SavedGame updatedSaveGame, string errorOnWrite) => {
        if (string.IsNullOrEmpty(errorOnWrite)) {
          // Saved to cloud
          Debug.Log("[AsyncCloudSave::Save]SUCCESS");

          // Make this object destroy
          Destroy(this.gameObject);
          return;
        } else {
          Debug.LogError("[AsyncCloudSave::Save]" + errorOnWrite);
          Destroy(this.gameObject);
          return;
        }
      });
    });
  }

  // 클라우드 파일을 확인하고 그에 대한 액션 수행
  private void DoActionOnCloudOpened(string saveFileName, Action<SavedGame, string> onAction) {
    // Open cloud file
    GameServices.SavedGames.OpenWithAutomaticConflictResolution(saveFileName, (SavedGame savedGame, string errorOnOpen)=>{
      onAction(savedGame, errorOnOpen);
    });
  }
}
