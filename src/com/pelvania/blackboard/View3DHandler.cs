using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using com.pelvania.common.data;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Video;

namespace com.pelvania.blackboard
{
    /// <summary>
    /// The board: builds each element from its stored file and places it under the current
    /// marker. The element is named after its file, so its type can be told from its name. When
    /// the scene shows more than one marker, the element waits until the user picks its marker.
    /// </summary>
    public class View3DHandler : MonoBehaviour
    {
        public List<Transform> markers;                                 //Marker slots of the board, in order
        public UnityEvent onMarkerRequested = new UnityEvent();         //An element waits for the user to pick its marker
        public UnityEvent onMarkerSelected = new UnityEvent();          //The marker choice is over

        private bool markerChosen;

        /// <summary>
        /// Index in markers of the marker that new elements go under.
        /// </summary>
        public int CurrentMarker { get; set; }

        public bool WaitingForMarker { get; set; }

        /// <summary>
        /// Markers shown in the current scene.
        /// </summary>
        public int MarkerCount
        {
            get
            {
                int count = 0;
                foreach (Transform marker in markers)
                {
                    if (marker.gameObject.activeInHierarchy)
                        count++;
                }
                return count;
            }
        }

        /// <summary>
        /// Ends the marker choice. The waiting element goes under CurrentMarker; when nothing waits
        /// any more (the loading was cancelled) it is dropped.
        /// </summary>
        public void OnMarkerSelected()
        {
            markerChosen = WaitingForMarker;
            WaitingForMarker = false;
            onMarkerSelected.Invoke();
        }

        /// <summary>
        /// A concept is the picture of the marker itself; it carries no element data.
        /// </summary>
        public IEnumerator LoadConcept(string _path, int _id, Action<GameObject> _onLoaded)
        {
            return LoadPicture(_path, false, _onLoaded);
        }

        public IEnumerator LoadImage(string _path, int _id, Action<GameObject> _onLoaded)
        {
            return LoadPicture(_path, true, _onLoaded);
        }

        /// <summary>
        /// A GIF shows its first frame.
        /// </summary>
        public IEnumerator LoadGif(string _path, int _id, Action<GameObject> _onLoaded)
        {
            return LoadPicture(_path, true, _onLoaded);
        }

        public IEnumerator LoadAudio(string _path, int _id, Action<GameObject> _onLoaded)
        {
            AudioClip clip = null;
            using (UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip("file://" + _path, AudioType.UNKNOWN))
            {
                yield return request.SendWebRequest();

                if (request.result == UnityWebRequest.Result.Success)
                    clip = DownloadHandlerAudioClip.GetContent(request);
                else
                    Debug.LogError(request.error);
            }
            if (clip == null)
            {
                _onLoaded(null);
                yield break;
            }

            GameObject go = new GameObject(Path.GetFileName(_path));
            go.AddComponent<AudioSource>().clip = clip;
            go.AddComponent<AudioDataHandler>();

            yield return Place(go, _onLoaded);
        }

        public IEnumerator LoadVideo(string _path, int _id, Action<GameObject> _onLoaded)
        {
            if (!File.Exists(_path))
            {
                Debug.LogError("Video not found: " + _path);
                _onLoaded(null);
                yield break;
            }

            GameObject go = new GameObject(Path.GetFileName(_path), typeof(RectTransform));
            go.AddComponent<RawImage>();
            go.AddComponent<VideoPlayer>().url = _path;
            go.AddComponent<VideoDataHandler>();

            yield return Place(go, _onLoaded);
        }

        public IEnumerator LoadModel(string _path, int _id, Action<GameObject> _onLoaded)
        {
            GameObject go = ModelLoader.Load(_path);
            if (go == null)
            {
                _onLoaded(null);
                yield break;
            }
            go.AddComponent<ElementDataHandler>();

            yield return Place(go, _onLoaded);
        }

        /// <summary>
        /// Builds an image from its file: a RawImage showing it, with element data unless it is a
        /// concept.
        /// </summary>
        private IEnumerator LoadPicture(string _path, bool _isElement, Action<GameObject> _onLoaded)
        {
            Texture2D texture = new Texture2D(2, 2);
            if (!File.Exists(_path) || !texture.LoadImage(File.ReadAllBytes(_path)))
            {
                Debug.LogError("Image can't be read: " + _path);
                _onLoaded(null);
                yield break;
            }

            GameObject go = new GameObject(Path.GetFileName(_path), typeof(RectTransform));
            go.AddComponent<RawImage>().texture = texture;
            if (_isElement)
                go.AddComponent<ElementDataHandler>();

            yield return Place(go, _onLoaded);
        }

        /// <summary>
        /// Puts the element under the current marker and hands it on. With more than one marker
        /// the element is hidden until OnMarkerSelected ends the choice.
        /// </summary>
        private IEnumerator Place(GameObject _go, Action<GameObject> _onLoaded)
        {
            if (MarkerCount > 1)
            {
                _go.SetActive(false);
                markerChosen = false;
                WaitingForMarker = true;
                onMarkerRequested.Invoke();

                while (WaitingForMarker)
                    yield return null;

                if (!markerChosen)
                {
                    Destroy(_go);
                    yield break;
                }
                _go.SetActive(true);
            }

            _go.transform.SetParent(markers[CurrentMarker], false);
            _onLoaded(_go);
        }
    }
}
