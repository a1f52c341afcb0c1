/*
 * Drives a fading panel of four input fields that edits the selected element's transform. Code
 * pushes values in through X, Y, Z and U, which write the fields with two decimals; the user's
 * edits come back through XChanged, YChanged, ZChanged and UChanged, which parse the text and
 * raise moveEvent, rotateEvent or scaleEvent depending on MoveRotScale. X and Z are sign-flipped
 * in Move mode, both when written to the fields and when sent in events. The panel fades out
 * hideTime seconds after the last ShowPanel call through Invoke and the HidePanel coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace com.pelvania.blackboard
{
    /// <summary>
    /// Script to control the XYZ coords and values of the selected virtual element.
    /// User can set the position of the element through X, Y and Z panels and 
    /// can set the rotation and the scale through X,Y,Z and U panels.
    /// Components 3-18-2019
    /// </summary>
    public class XYZPanelHandler : MonoBehaviour
    {
        /// <summary>
        /// move_P is shown for Move and Rot, rotScale_P only for Scale.
        /// </summary>
        public GameObject move_P;
        public GameObject rotScale_P;

        public TMP_InputField x_IF;
        public TMP_InputField y_IF;
        public TMP_InputField z_IF;
        public TMP_InputField u_IF;

        /// <summary>
        /// ChangeButtons activates icons[0], [1] or [2] for Move, Rot or Scale, so at least three
        /// entries are needed.
        /// </summary>
        public List<GameObject> icons;

        /// <summary>
        /// Delay in seconds before OnUnselected runs; each ShowPanel call cancels the pending call
        /// and starts the delay again.
        /// </summary>
        private readonly float hideTime = 3f;

        /// <summary>
        /// Set only through the properties; the Changed handlers raise events but never store the
        /// parsed value here.
        /// </summary>
        private float x;
        private float y;
        private float z;
        private float u;

        private bool userSelected;

        public enum MOVEROTSCALE
        {
            None,
            Move,
            Rot,
            Scale
        }

        private MOVEROTSCALE moveRotScale;
        /// <summary>
        /// Set true by ShowPanel, Start and OnEnable, and false once the panel is hidden, disabled
        /// or destroyed; OnUnselected reads it to choose between the fade and an instant hide.
        /// </summary>
        private bool isPanelActive;

        public XYZMoveRotEvent moveEvent = new XYZMoveRotEvent();
        public XYZMoveRotEvent rotateEvent = new XYZMoveRotEvent();
        public XYZScaleEvent scaleEvent = new XYZScaleEvent();

        public MOVEROTSCALE MoveRotScale
        {
            get => moveRotScale;
            set
            {
                moveRotScale = value;
                ChangeButtons();
            }
        }

        /// <summary>
        /// Gates all four Changed handlers. Setting it, even to false, shows the panel and restarts
        /// the hide timer; setting it to false also fills empty fields with 0.
        /// </summary>
        public bool UserSelected
        {
            get => userSelected;
            set
            {
                userSelected = value;
                ShowPanel();

                if (!userSelected)
                {
                    CheckIFs();
                }
            }
        }

        /// <summary>
        /// In Move mode the stored and shown value is the negation of what is passed: setting X to
        /// 1.5 shows -1.50.
        /// </summary>
        public float X
        {
            get => x;
            set
            {
                if (moveRotScale == MOVEROTSCALE.Move)
                    x = CorrectXZMove(value);
                else
                    x = value;

                x_IF.text = x.ToString("F2");
            }
        }

        public float Y
        {
            get => y;
            set
            {
                y = value;
                y_IF.text = y.ToString("F2");
            }
        }

        public float Z
        {
            get => z;
            set
            {
                if (moveRotScale == MOVEROTSCALE.Move)
                    z = CorrectXZMove(value);
                else
                    z = value;

                z_IF.text = z.ToString("F2");
            }
        }

        public float U
        {
            get => u;
            set
            {
                u = value;
                u_IF.text = u.ToString("F2");
            }
        }


        // Start is called before the first frame update
        void Start()
        {
            MoveRotScale = MOVEROTSCALE.None;

            isPanelActive = true;
        }

        private void OnEnable()
        {
            isPanelActive = true;
        }

        private void OnDisable()
        {
            isPanelActive = false;
        }

        /// <summary>
        /// Ignored unless UserSelected. In Move mode the parsed value is negated again and sent as
        /// a move along X alone; in every other mode it is sent as a rotation about X. Text that
        /// does not parse sends nothing.
        /// </summary>
        public void XChanged(TMP_InputField _if)
        {
            if (!UserSelected)
                return;

            ShowPanel();

            if (float.TryParse(_if.text, out float _value))
            {
                if (moveRotScale == MOVEROTSCALE.Move)
                {
                    // Zero is sent as 1e-11 rather than 0.
                    if (_value == 0f)
                        _value = 0.00000000001f;

                    moveEvent.Invoke(new Vector3(CorrectXZMove(_value), 0, 0));
                }
                else
                {
                    // Rotation angles above 360 or below 0 are wrapped and written back to the
                    // field: 370 becomes 10, and -30 and -390 both become 330, since C# % keeps
                    // the dividend's sign (-390 % 360 is -30). Exactly 360 passes through
                    // unchanged.
                    if (_value == 0f)
                        _value = 0.00000000001f;
                    else if (_value > 360)
                    {
                        _value %= 360;
                        _if.text = _value.ToString();
                    }
                    else if (_value < 0)
                    {
                        _value = 360 + (_value % 360);
                        _if.text = _value.ToString();
                    }

                    rotateEvent.Invoke(new Vector3(_value, 0, 0));
                }
            }
        }

        /// <summary>
        /// Same as XChanged but along Y, and the Move value is sent without negation.
        /// </summary>
        public void YChanged(TMP_InputField _if)
        {
            if (!UserSelected)
                return;

            ShowPanel();

            if (float.TryParse(_if.text, out float _value))
            {
                if (moveRotScale == MOVEROTSCALE.Move)
                {
                    if (_value == 0f)
                        _value = 0.00000000001f;
                    moveEvent.Invoke(new Vector3(0, _value, 0));
                }
                else
                {
                    if (_value == 0f)
                        _value = 0.00000000001f;
                    else if (_value > 360)
                    {
                        _value %= 360;
                        _if.text = _value.ToString();
                    }
                    else if (_value < 0)
                    {
                        _value = 360 + (_value % 360);
                        _if.text = _value.ToString();
                    }

                    rotateEvent.Invoke(new Vector3(0, _value, 0));
                }
            }
        }

        /// <summary>
        /// Same as XChanged but along Z, with the Move value negated.
        /// </summary>
        public void ZChanged(TMP_InputField _if)
        {
            if (!UserSelected)
                return;

            ShowPanel();

            if (float.TryParse(_if.text, out float _value))
            {
                if (moveRotScale == MOVEROTSCALE.Move)
                {
                    if (_value == 0f)
                        _value = 0.00000000001f;

                    moveEvent.Invoke(new Vector3(0, 0, CorrectXZMove(_value)));
                }
                else
                {
                    if (_value == 0f)
                        _value = 0.00000000001f;
                    else if (_value > 360)
                    {
                        _value %= 360;
                        _if.text = _value.ToString();
                    }
                    else if (_value < 0)
                    {
                        _value = 360 + (_value % 360);
                        _if.text = _value.ToString();
                    }

                    rotateEvent.Invoke(new Vector3(0, 0, _value));
                }
            }
        }

        /// <summary>
        /// Sends the parsed value to scaleEvent, raising zero or negative input to 0.0005. Unlike
        /// the other handlers it does not call ShowPanel, so it does not restart the hide timer.
        /// </summary>
        public void UChanged(TMP_InputField _if)
        {
            if (!UserSelected)
                return;

            if (float.TryParse(_if.text, out float _value))
            {
                if (_value <= 0)
                    _value = 0.0005f;

                scaleEvent.Invoke(_value);
            }
        }

        /// <summary>
        /// Replaces empty field text with 0; runs when UserSelected becomes false.
        /// </summary>
        public void CheckIFs()
        {
            if (x_IF.text == "")
                x_IF.text = 0.ToString();

            if (y_IF.text == "")
                y_IF.text = 0.ToString();

            if (z_IF.text == "")
                z_IF.text = 0.ToString();

            if (u_IF.text == "")
                u_IF.text = 0.ToString();
        }

        /// <summary>
        /// Runs from the Invoke in ShowPanel, so its name must match the string there. A panel
        /// marked active fades through HidePanel; otherwise it is hidden at once.
        /// </summary>
        public void OnUnselected() //called from Invoke
        {
            if (isPanelActive)
                StartCoroutine(HidePanel());
            else
            {
                GetComponent<CanvasGroup>().alpha = 0;
                GetComponent<CanvasGroup>().blocksRaycasts = false;
                isPanelActive = false;
            }
        }

        public void ShowPanel()
        {
            isPanelActive = true;

            //cancel remaining hide method call if any exist, and a hide fade still running
            CancelInvoke("OnUnselected");
            // Without this, a fade already under way would keep lowering alpha after it is set to
            // 1 below. It stops every coroutine on this component.
            StopAllCoroutines();

            GetComponent<CanvasGroup>().alpha = 1;
            GetComponent<CanvasGroup>().blocksRaycasts = true;

            //call the hide method
            Invoke("OnUnselected", hideTime);
        }

        /// <summary>
        /// Lowers alpha from 1 by deltaTime/0.3 each frame, about 18 frames at 60 fps, then sets it
        /// to exactly 0 and stops the panel taking raycasts.
        /// </summary>
        public IEnumerator HidePanel()
        {
            float duration = 0.3f;
            float normalizedTime = 1.0f;

            while (normalizedTime > 0)
            {
                GetComponent<CanvasGroup>().alpha = normalizedTime;
                normalizedTime -= Time.deltaTime / duration;
                yield return null;
            }

            GetComponent<CanvasGroup>().alpha = 0;
            GetComponent<CanvasGroup>().blocksRaycasts = false;
            isPanelActive = false;
        }

        /// <summary>
        /// None matches no branch, so the panels and icons stay as they were; Start sets None and
        /// so keeps the scene's initial layout.
        /// </summary>
        private void ChangeButtons()
        {
            if (MoveRotScale == MOVEROTSCALE.Move)
            {
                move_P.SetActive(true);
                rotScale_P.SetActive(false);

                icons[0].SetActive(true);
                icons[1].SetActive(false);
                icons[2].SetActive(false);
            }
            else if (MoveRotScale == MOVEROTSCALE.Rot)
            {
                move_P.SetActive(true);
                rotScale_P.SetActive(false);

                icons[0].SetActive(false);
                icons[1].SetActive(true);
                icons[2].SetActive(false);
            }
            else if (MoveRotScale == MOVEROTSCALE.Scale)
            {
                move_P.SetActive(false);
                rotScale_P.SetActive(true);

                icons[0].SetActive(false);
                icons[1].SetActive(false);
                icons[2].SetActive(true);
            }
        }

        private void OnDestroy()
        {
            moveEvent.RemoveAllListeners();
            rotateEvent.RemoveAllListeners();
            scaleEvent.RemoveAllListeners();
            isPanelActive = false;
        }

        /// <summary>
        /// Move X and Z are inverted. Correct this.
        /// </summary>
        /// <param name="_value"></param>
        /// <returns></returns>
        private float CorrectXZMove(float _value)
        {
            // Negation is its own inverse, so the same call converts values both from events to
            // fields and from fields to events.
            return -_value;
        }
    }
}
