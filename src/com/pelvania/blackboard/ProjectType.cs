/*
 * Sets the child Image's sprite once at Start, indexing sprites by Data.CurrentScene.type, so
 * sprites needs an entry for each type value.
 */
using UnityEngine;


namespace com.pelvania.blackboard
{
    /// @class ProjectType
    /// Shows type of project (AR/VR/XR).

    public class ProjectType : MonoBehaviour
    {
        public Sprite[] sprites;


        void Start()
        {
            Initialize();
        }

        void Initialize()
        {
            GetComponentInChildren<UnityEngine.UI.Image>().sprite = sprites[com.pelvania.common.utils.Data.CurrentScene.type];
        }
    }
}
