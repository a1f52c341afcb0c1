/*
 * Routes the multimedia scene's UI actions to MultimediaHelper, SceneHelper, the AR scene handler
 * and MViewHandler. These actions cover photo, audio, video and model capture or loading, plus
 * deleting selected elements. Start must run before the other methods: it finds the
 * ARVRSceneHandler in the scene and the SceneHelper on this object. It also hooks
 * SceneHelper.onElementLoaded so each loaded element closes the waiting modal and refills the
 * thumbnail grid. Photo and video flows follow a fixed order: a Picture or Record method opens the
 * camera panel, a capture call records, and Save or a full cancel resets the AR scene and returns
 * to the main panel.
 */
using System.IO;
using System;
using UnityEngine;
using com.pelvania.common.utils;
using com.pelvania.common.localization;
using UnityEngine.Events;
using easyar;
using TMPro;
using com.pelvania.arvr;

namespace com.pelvania.multimedia
{
  public class MMainHandler : MainHandler
  {
    public MViewHandler viewHandler;
    public SelectionHandler selectionHandler;

    private ARVRSceneHandler arvrSceneHandler;
    private SceneHelper sceneHelper;

    public void DeleteElements()
    {
      // The selection is flagged as being in a modal window before the dialog opens. Both dialog
      // outcomes end in ResetSelectionElements, which clears the flag through OnCancelPressed.
      selectionHandler.IsModalWindow = true;
      // The message gets the selection count and a plural suffix: 1 item gives "", 3 items give
      // "s". The first callback only resets the selection; the second deletes.
      ModalWindowHandler.Instance.ShowCancelOkWindow(LanguageHandler.Instance.GetString("warning"), string.Format(LanguageHandler.Instance.GetString("message_delete_elements"), selectionHandler.SelectedItems.Count, selectionHandler.SelectedItems.Count == 1 ? "" : "s"),
        delegate () { ResetSelectionElements(); }, delegate () {
          bool _refresh = false;
            // Each element is deleted by its GameObject name. _refresh turns true if at least one
            // deletion reports success.
            foreach (GameObject _gObject in selectionHandler.SelectedItems)
            {
              if (sceneHelper.DeleteElementFromDDBB(_gObject.name))
              {
                _refresh = true;
              }
            }
            if (_refresh)
            {
              // Unused assets are unloaded before the grid is rebuilt, so resources used only by
              // deleted elements can be freed. Both steps are skipped when nothing was deleted.
              Resources.UnloadUnusedAssets();
              selectionHandler.FillThumbnailGrid();
            }
            
            ResetSelectionElements();
        });
    }

    private void Start()
    {
      arvrSceneHandler = FindObjectOfType<ARVRSceneHandler>();

      sceneHelper = GetComponent<SceneHelper>();
      // Loading runs in coroutines started by the Load methods below. When an element finishes,
      // this listener marks the modal window finished and rebuilds the thumbnails to include it.
      sceneHelper.onElementLoaded.AddListener(() =>
      {
        ModalWindowHandler.Instance.Finished = true;
        selectionHandler.FillThumbnailGrid();
      });
    }

    private void Update()
    {
      // Escape returns to the Home scene from any panel.
      if (Input.GetKeyDown(KeyCode.Escape))
      {
        viewHandler.LoadScene(ViewHandler.SCENES.Home);
      }
    }

    public void MarkerPicture()
    {
      // Only the marker photo path turns off the front camera's horizontal flip. SavePicture and
      // CancelPicture(false) set it back to Target; ImagePicture leaves it unchanged.
      arvrSceneHandler.ShowCameraForPictureOnBB();
      viewHandler.ShowPicturePanel();
      arvrSceneHandler.easyARHandler.GetComponent<ARSession>().HorizontalFlipFront = ARSession.ARHorizontalFlipMode.None;
    }

    #region CAMERA
    public void ChangeAspectRatio(int _val)
    {
      // The helper is updated first because MViewHandler.ChangeAspectRatio sizes the black bars
      // from the helper's BlackPanelsWidth and BlackPanelsHeight.
      MultimediaHelper.Instance.ChangeAspectRatio(_val);
      viewHandler.ChangeAspectRatio();
    }

    public void TakePicture()
    {
      // The capture runs as a coroutine. The screenshot panel is shown only once the callback
      // delivers the texture.
      StartCoroutine(MultimediaHelper.Instance.TakePicture((screenshot) => {

        viewHandler.screenshotPanel.SetActive(true);
        viewHandler.SetScreenshot(screenshot);
      }));
    }

    public void SavePicture()
    {
      sceneHelper.SavePicture();
      arvrSceneHandler.ResetARScene();
      viewHandler.ShowMainPanel();
      arvrSceneHandler.easyARHandler.GetComponent<ARSession>().HorizontalFlipFront = ARSession.ARHorizontalFlipMode.Target;
    }

    public void CancelPicture(bool _picTaken)
    {
      // With a picture taken, cancelling just discards it and reopens the camera panel for another
      // shot. Without one, it leaves capture mode completely.
      if (_picTaken)
      {
        viewHandler.ShowPicturePanel();
      }
      else
      {
        arvrSceneHandler.ResetARScene();
        viewHandler.ShowMainPanel();
        DeletePreviousPictures();
        // Clearing LastScreenshot after deleting the files means no stale picture path remains.
        Data.LastScreenshot = "";
        arvrSceneHandler.easyARHandler.GetComponent<ARSession>().HorizontalFlipFront = ARSession.ARHorizontalFlipMode.Target;
      }
    }

    public void DeletePreviousPictures()
    {
      MultimediaHelper.Instance.DeletePreviousPictures();
    }

    public void LoadMarker()
    {
      StartCoroutine(sceneHelper.LoadMarkerCoroutine());
    }

    public void ImagePicture()
    {
      arvrSceneHandler.ShowCameraForPictureOnBB();
      viewHandler.ShowPicturePanel();
    }

    public void LoadImage()
    {
      StartCoroutine(sceneHelper.LoadImageCoroutine());
    }
    #endregion CAMERA

    #region AUDIO

    public void AudioRecord()
    {
      viewHandler.audioPanel.SetActive(true);
    }

    public void StartAudioRecording()
    {
      // With no microphone found, the error is logged and recording never starts.
      if (Microphone.devices.Length == 0)
      {
        Debug.LogError("no microphones");
        return;
      }
      MultimediaHelper.Instance.StartRecordingAudio();
    }

    public void StopAudioRecording()
    {
      MultimediaHelper.Instance.StopRecordingAudio();
    }

    public void ReplayAudio()
    {
      MultimediaHelper.Instance.ListenToRecordedAudio(viewHandler.audioPanel);
    }

    public void StopAudio()
    {
      MultimediaHelper.Instance.StopListeningToRecordedAudio(viewHandler.audioPanel);
    }

    public void SetAudioName(TMP_InputField _if)
    {
      // The default name is "REC-" followed by a timestamp to the minute, using .NET's custom date
      // format.
      _if.text = "REC-" + DateTime.Now.ToString("yyyyMMdd_HHmm");
    }

    public void SaveAudio(TMP_InputField _if)
    {
      MultimediaHelper.Instance.SaveAudio(_if.text);
    }

    public void CancelAudio()
    {
      MultimediaHelper.Instance.CancelRecording();
    }

    public void LoadAudio()
    {
      StartCoroutine(sceneHelper.LoadAudioCoroutine());
    }
    #endregion AUDIO

    #region VIDEO
    public void VideoRecord()
    {
      viewHandler.ShowVideoPanel();
      arvrSceneHandler.ShowCameraForPictureOnBB();
    }

    public void StartVideoRecording()
    {
      // RecordVideo returns false when recording can't begin. In that case the AR scene is reset
      // and the UI goes back to the main panel with the stop button hidden.
      if (!MultimediaHelper.Instance.RecordVideo(false))
      {
        arvrSceneHandler.ResetARScene();
        viewHandler.stopButton.SetActive(false);
        viewHandler.ShowMainPanel();
        Debug.LogError("Recording Error: not ready \n");
      }
    }

    public void StopVideoRecording()
    {
      // StopVideoRecording returns the recorded file's path; an empty string signals failure,
      // which shows an error dialog with a no-op callback.
      if (MultimediaHelper.Instance.StopVideoRecording() != "")
      {
        viewHandler.videoPreviewPanel.SetActive(true);
        MultimediaHelper.Instance.SetVideoPreview();
      }
      else
      {
        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_video"), () => { });
      }
    }

    public void SetVideoName(TMP_InputField _if)
    {
      _if.text = Path.GetFileNameWithoutExtension(Data.LastVideo);
    }

    public void SaveVideo(TMP_InputField _if)
    {
      string _name = _if.text;
      // An empty name falls back to the recording's current file name, so the file keeps its name.
      if (_name == "")
      {
        _name = Path.GetFileNameWithoutExtension(Data.LastVideo);
      } 
      // The file is always saved as ".mp4" in its own folder. An earlier recording left there
      // under that name is replaced, since File.Move does not overwrite.
      string _path = Path.GetFullPath(Path.GetDirectoryName(Data.LastVideo)) + "/" + _name + ".mp4";
      // The delete is skipped when the target is the recording itself, for example when the
      // default name is kept. Example: LastVideo "/v/REC-1.mp4" with input "trip" moves the file
      // to "/v/trip.mp4", first deleting any older "trip.mp4".
      if (!string.Equals(Path.GetFullPath(_path), Path.GetFullPath(Data.LastVideo), StringComparison.OrdinalIgnoreCase))
        File.Delete(_path);
      File.Move(Data.LastVideo, _path);
      // LastVideo is updated after the move, so later reads such as SetVideoName see the renamed
      // file.
      Data.LastVideo = _path;
      sceneHelper.SaveVideo();
      arvrSceneHandler.ResetARScene();
      viewHandler.ShowMainPanel();
    }

    public void CancelVideo()
    {
      arvrSceneHandler.ResetARScene();
      viewHandler.ShowMainPanel();
      // Cancelling discards recorded videos through the helper, after the UI has returned to the
      // main panel.
      DeletePreviousVideos();
    }

    public void DeletePreviousVideos()
    {
      MultimediaHelper.Instance.DeletePreviousVideos();
    }

    public void LoadVideo()
    {
      StartCoroutine(sceneHelper.LoadVideoCoroutine());
    }
    #endregion VIDEO

    #region MODEL
    public void LoadModel()
    {
      StartCoroutine(sceneHelper.LoadModelCoroutine());
    }
    #endregion MODEL

    #region DEMO

    public void ShowHideDemoModels()
    {
    }

    public void OnLogoClick()
    {
      Application.OpenURL("https://outreach-lab.example");
    }
    #endregion

    private void ResetSelectionElements()
    {
      // Both outcomes of the delete dialog use this to clear the selection.
      selectionHandler.OnCancelPressed();
    }
  }
}
