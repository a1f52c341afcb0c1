using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;
using static Tests.Home.HomeServerScene;
using static Tests.Home.StartScene;
namespace Tests.Home
{
    public class ZzS4Debug
    {
        private readonly ITestOutputHelper o;
        public ZzS4Debug(ITestOutputHelper _o) { o = _o; Clean(); }
        [Fact]
        public void Dbg()
        {
            var img = Go("Image", Go("B", null), typeof(RawImage), typeof(RawImageFitter));
            img.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 200);
            o.WriteLine("p " + img.GetComponentInParent<RectTransform>().gameObject.name + " " + img.GetComponent<RawImage>().GetComponentInParent<RectTransform>().gameObject.name);
            img.GetComponent<RawImage>().texture = new Texture2D(4, 1);
            img.GetComponent<RawImageFitter>().FitImage(true);
            o.WriteLine("fit " + img.GetComponent<RectTransform>().rect.size);
            for (int i = 0; i < 4; i++) { Host.RunFrame(); o.WriteLine("f " + img.GetComponent<RectTransform>().rect.size); }
            Assert.True(false);
        }
        void Dbg2()
        {
            var main = BuildHome();
            foreach (var b in main.viewer.banners) o.WriteLine("before " + b.GetComponentInChildren<RawImage>().GetComponent<RectTransform>().rect.size);
            o.WriteLine("ok " + Host.RunUntil(() => StartedUp(main)) + " t=" + Time.time); foreach (var b in main.viewer.banners) o.WriteLine("mid " + b.GetComponentInChildren<RawImage>().GetComponent<RectTransform>().rect.size); Host.RunFrames(3);
            foreach (var b in main.viewer.banners) o.WriteLine("after " + b.GetComponentInChildren<RawImage>().GetComponent<RectTransform>().rect.size + " " + b.GetComponentInChildren<RawImage>().texture.width+"x"+b.GetComponentInChildren<RawImage>().texture.height);
        }
    }
}
