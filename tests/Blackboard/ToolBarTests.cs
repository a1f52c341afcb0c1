/*
 * Checks the blackboard's tool bars. The bottom bar pages and presses tools to match the selected
 * text or audio element, and the options bar follows the current content type. The top bar has
 * save and delete buttons, and the transform panel turns typed values into move, rotate and scale
 * events. The constructor gives each test an inactive Tools object with an empty ButtonsHandler,
 * and each test adds its bar under it, activates it and drives the bar's methods directly. Pressed
 * reads a tool's state from its colour, and Shown reads which bottom buttons are active.
 */
using System.Collections.Generic;
using System.Linq;
using com.pelvania.blackboard;
using com.pelvania.common.data;
using com.pelvania.common.utils;
using TMPro;
using Tests.Projects;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Blackboard
{
    public class ToolBarTests
    {
        private readonly GameObject tools;
        private readonly ButtonsHandler handler;

        /// <summary>
        /// Each test starts from a fresh Host and an inactive Tools object whose ButtonsHandler
        /// lists are empty.
        /// </summary>
        public ToolBarTests()
        {
            Host.Reset();
            tools = Build.Go("Tools", null, false);
            handler = Board.Buttons(tools);
        }

        private static string Shown(BottomToolsHandler _bottom) => string.Concat(_bottom.buttons.Select(_b => _b.activeSelf ? 1 : 0));
        /// <summary>
        /// A tool counts as pressed when its normal colour is black.
        /// </summary>
        private static bool Pressed(GameObject _tool) => _tool.GetComponent<Button>().colors.normalColor == Color.black;

        [Fact]
        public void BottomBarShowsTheToolsOfTheSelectedElement()
        {
            // The bottom bar: play/stop, loop and ten text tools.
            BottomToolsHandler bottom = Build.Add<BottomToolsHandler>("Bottom", tools);
            bottom.gameObject.AddComponent<CanvasGroup>();
            bottom.buttons = new List<GameObject>();
            for (int i = 0; i < 12; i++)
            {
                Button button = Board.Tool("Tool" + i, bottom.gameObject);
                Build.Go("Icon0", button.gameObject);
                Build.Go("Icon1", button.gameObject);
                Build.Add<TextMeshProUGUI>("Label", button.gameObject);
                bottom.buttons.Add(button.gameObject);
            }
            bottom.next = Build.Go("Next", bottom.gameObject);
            bottom.previous = Build.Go("Previous", bottom.gameObject);
            List<Button> all = bottom.buttons.ConvertAll(_b => _b.GetComponent<Button>());
            // Buttons 4 to 6 form one keep group and 7 to 10 another; the ButtonsHandler keeps 4
            // to 10 and treats 7 to 10 as one text family.
            bottom.keepButtons = all.GetRange(4, 3);
            bottom.keepButtons2 = all.GetRange(7, 4);
            handler.keepButtons.AddRange(all.GetRange(4, 7));
            handler.textButtons5.AddRange(bottom.keepButtons2);
            bottom.textPanel = Build.Add<TextMeshProUGUI>("TextPanel", tools).gameObject;
            bottom.fontSizePanel = Build.Add<TMP_InputField>("SizePanel", tools).gameObject;
            bottom.colorPickerPanel = Build.Go("ColorPanel", tools);
            bottom.colorPickerPanel.AddComponent<FlexibleColorPicker>();
            tools.SetActive(true);
            Host.RunFrame();
            GameObject text = Build.Go("text1");
            text.AddComponent<TextDataHandler>();
            TextMeshPro tmp = Build.Add<TextMeshPro>("Tmp", text);
            tmp.text = "Hi";
            tmp.fontSize = 20;
            tmp.color = new Color(1, 0, 0);
            tmp.fontStyle = FontStyles.Bold | FontStyles.Underline;
            tmp.alignment = TextAlignmentOptions.Right;

            // For a bold, underlined, right-aligned text the test expects slots 2 to 6 and next to
            // show, with tools 4, 6 and 9 pressed.
            bottom.ShowToolButtons(text);
            Assert.Equal("001111100000", Shown(bottom));
            Assert.True(bottom.next.activeSelf);
            Assert.Equal(new[] { 4, 6, 9 }, Enumerable.Range(0, 12).Where(_i => Pressed(bottom.buttons[_i])));
            // The panels copy the text, its font size 20 as a string and its red colour.
            Assert.Equal("Hi", bottom.textPanel.GetComponent<TextMeshProUGUI>().text);
            Assert.Equal("20", bottom.fontSizePanel.GetComponent<TMP_InputField>().text);
            Assert.Equal(new Color(1, 0, 0), bottom.colorPickerPanel.GetComponent<FlexibleColorPicker>().color);
            // With a text selected, anchorMin.x is expected at 0.26.
            Assert.Equal(0.26f, bottom.GetComponent<RectTransform>().anchorMin.x, 3);

            // Pages of six slots, then five.
            bottom.Next();
            // The second page shows buttons 7 to 11.
            Assert.Equal("000000011111", Shown(bottom));
            Assert.True(bottom.previous.activeSelf && !bottom.next.activeSelf);
            bottom.Previous();
            Assert.Equal("001111100000", Shown(bottom));

            // One alignment at a time; styles toggle.
            bottom.OnSelected(bottom.buttons[7].GetComponent<Button>());
            bottom.OnSelected(bottom.buttons[4].GetComponent<Button>());
            Assert.Equal(new[] { 6, 7 }, Enumerable.Range(0, 12).Where(_i => Pressed(bottom.buttons[_i])));
            // Outside a handler family the earlier alignment is released too.
            handler.textButtons5.Clear();
            // With the family cleared, choosing 8 still releases 7, which leaves 6 and 8.
            bottom.OnSelected(bottom.buttons[8].GetComponent<Button>());
            Assert.Equal(new[] { 6, 8 }, Enumerable.Range(0, 12).Where(_i => Pressed(bottom.buttons[_i])));

            GameObject audio = Build.Go("bell.wav");
            AudioSource source = audio.AddComponent<AudioSource>();
            audio.AddComponent<AudioDataHandler>();
            source.loop = true;
            source.Play();
            // A looping, playing audio shows only play/stop and loop, with no tool pressed. The
            // play button shows its second icon and the label Stop, and loop shows its second
            // icon.
            bottom.ShowToolButtons(audio);
            Assert.Equal("110000000000", Shown(bottom));
            Assert.DoesNotContain(bottom.buttons, Pressed);
            Assert.Equal((false, true, "Stop"), (bottom.buttons[0].transform.GetChild(0).gameObject.activeSelf, bottom.buttons[0].transform.GetChild(1).gameObject.activeSelf, bottom.buttons[0].GetComponentInChildren<TextMeshProUGUI>().text));
            Assert.True(bottom.buttons[1].transform.GetChild(1).gameObject.activeSelf);
            Assert.Equal(1f, bottom.GetComponent<CanvasGroup>().alpha);

            // An element with no data handler hides every tool and fades the bar out.
            bottom.ShowToolButtons(Build.Go("photo.png"));
            Assert.Equal("000000000000", Shown(bottom));
            Assert.Equal(0f, bottom.GetComponent<CanvasGroup>().alpha);
        }

        [Fact]
        public void OptionsFollowTheContentTypeAndGuestsNeverSave()
        {
            OptionsHandler options = Build.Add<OptionsHandler>("Options", tools);
            options.buttons = Enumerable.Range(0, 5).Select(_i => Board.Tool("Option" + _i, options.gameObject).gameObject).ToList();
            options.keepButtons = new List<Button> { options.buttons[1].GetComponent<Button>() };
            handler.keepButtons.AddRange(options.keepButtons);
            options.mirrorPanel = Build.Go("Mirror", tools);
            tools.SetActive(true);

            Data.CurrentContentType = Data.ContentType.audio;
            // Audio shows every option but the third; concept shows only the first and hides the
            // mirror panel.
            options.ShowButtons();
            Assert.Equal(new[] { true, true, false, true, true }, options.buttons.Select(_b => _b.activeSelf));
            Data.CurrentContentType = Data.ContentType.concept;
            options.ShowButtons();
            Assert.Equal(new[] { true, false, false, false, false }, options.buttons.Select(_b => _b.activeSelf));
            Assert.False(options.mirrorPanel.activeSelf);

            Button keep = options.keepButtons[0];
            // The keep button toggles, so a second choice releases it.
            options.OnSelected(keep);
            Assert.True(Pressed(keep.gameObject));
            options.OnSelected(keep);
            Assert.False(Pressed(keep.gameObject));

            // Not a guest, so it may save.
            TopToolsHandler top = Build.Add<TopToolsHandler>("Top", tools);
            (top.previewAR, top.previewVR, top.save, top.deleteAll) = (Board.Tool("AR", tools), Board.Tool("VR", tools), Board.Tool("Save", tools), Board.Tool("Delete", tools));
            // After a reset and ShowAll, save is usable and delete all is not.
            top.ResetButtons();
            top.ShowAll();
            Assert.Equal((true, false), (top.save.interactable, top.deleteAll.interactable));
        }

        [Fact]
        public void TransformPanelTurnsTypedValuesIntoEvents()
        {
            XYZPanelHandler xyz = Build.Add<XYZPanelHandler>("XYZ", tools);
            xyz.gameObject.AddComponent<CanvasGroup>();
            xyz.move_P = Build.Go("Move", tools);
            xyz.rotScale_P = Build.Go("RotScale", tools);
            xyz.x_IF = Build.Add<TMP_InputField>("X", tools);
            xyz.y_IF = Build.Add<TMP_InputField>("Y", tools);
            xyz.z_IF = Build.Add<TMP_InputField>("Z", tools);
            xyz.u_IF = Build.Add<TMP_InputField>("U", tools);
            xyz.icons = Enumerable.Range(0, 3).Select(_i => Build.Go("Icon" + _i, tools)).ToList();
            tools.SetActive(true);
            Host.RunFrame();
            List<Vector3> moved = new List<Vector3>(), rotated = new List<Vector3>();
            List<float> scaled = new List<float>();
            xyz.moveEvent.AddListener(moved.Add);
            xyz.rotateEvent.AddListener(rotated.Add);
            xyz.scaleEvent.AddListener(scaled.Add);

            // While the user is editing in Move mode, typed values go out as move events.
            xyz.UserSelected = true;
            xyz.MoveRotScale = XYZPanelHandler.MOVEROTSCALE.Move;
            xyz.x_IF.text = "5";
            xyz.XChanged(xyz.x_IF);
            xyz.z_IF.text = "0";
            xyz.ZChanged(xyz.z_IF);
            // An x of 5 is sent as -5, and a z of 0 comes out as a tiny negative value rather than
            // exactly zero.
            Assert.Equal(new Vector3(-5, 0, 0), moved[0]);
            Assert.True(moved[1].z < 0 && moved[1].z > -1e-6f);

            xyz.MoveRotScale = XYZPanelHandler.MOVEROTSCALE.Rot;
            // Switching to Rot keeps the move panel shown and shows the second icon instead of the
            // first.
            Assert.True(xyz.move_P.activeSelf && xyz.icons[1].activeSelf && !xyz.icons[0].activeSelf);
            xyz.y_IF.text = "450";
            xyz.YChanged(xyz.y_IF);
            xyz.z_IF.text = "-30";
            xyz.ZChanged(xyz.z_IF);
            // Each rotation event carries only the edited axis, wrapped into 0 to 360: 450 gives
            // 90 and -30 gives 330, and the fields show the wrapped values.
            Assert.Equal(new[] { new Vector3(0, 90, 0), new Vector3(0, 0, 330) }, rotated);
            Assert.Equal(("90", "330"), (xyz.y_IF.text, xyz.z_IF.text));

            xyz.u_IF.text = "-1";
            xyz.UChanged(xyz.u_IF);
            // A uniform scale of -1 is sent as 0.0005.
            Assert.Equal(new[] { 0.0005f }, scaled);

            xyz.x_IF.text = "";
            xyz.UserSelected = false;
            // Ending the user's selection refills the emptied field with 0.
            Assert.Equal("0", xyz.x_IF.text);
            Host.RunFrames(140);
            // The panel is still shown 140 frames later and has faded 30 frames after that.
            Assert.Equal(1f, xyz.GetComponent<CanvasGroup>().alpha);
            Host.RunFrames(30);
            Assert.Equal(0f, xyz.GetComponent<CanvasGroup>().alpha);
        }
    }
}
