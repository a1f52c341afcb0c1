using com.pelvania.common.data;
using Tests.Projects;
using UnityEngine;
using Xunit;

namespace Tests.Blackboard
{
    public class DuplicatedConceptsTests
    {
        private readonly DuplicatedConceptsHandler handler;

        public DuplicatedConceptsTests()
        {
            Host.Reset();
            handler = new GameObject("Duplicates").AddComponent<DuplicatedConceptsHandler>();
        }

        // A marker holding _count elements named <name>0, <name>1...
        private static GameObject Marker(string _name, int _count)
        {
            GameObject marker = Build.Go(_name);
            for (int i = 0; i < _count; i++)
                Element(marker, _name + i);
            return marker;
        }

        private static GameObject Element(GameObject _marker, string _name)
        {
            GameObject element = Build.Go(_name, _marker);
            element.AddComponent<ElementDataHandler>();
            return element;
        }

        private static string Next(GameObject _marker, int _index) => _marker.GetComponentsInChildren<ElementDataHandler>()[_index].NextElement?.name;

        [Fact]
        public void DuplicatedMarkersLinkSameIndexElementsInARing()
        {
            GameObject a = Marker("a", 2), b = Marker("b", 2), c = Marker("c", 2);
            handler.AddDuplicatedMarker(a, b);
            handler.AddDuplicatedMarker(b, c);
            Assert.Equal(new[] { "c0", "c1", "a0", "a1", "b0", "b1" }, new[] { Next(a, 0), Next(a, 1), Next(b, 0), Next(b, 1), Next(c, 0), Next(c, 1) });

            handler.RemoveDuplicatedMarker(b);
            Assert.Equal(new[] { "c0", "a0" }, new[] { Next(a, 0), Next(c, 0) });

            // A new element is linked once its peer exists on the other marker.
            Element(a, "a2");
            handler.AddElementToMarker(a, a.transform.Find("a2").gameObject);
            Assert.Null(Next(a, 2));
            handler.AddElementToMarker(c, Element(c, "c2"));
            Assert.Equal(new[] { "c2", "a2" }, new[] { Next(a, 2), Next(c, 2) });

            // The last pair is undone: links cleared and the group free again.
            handler.RemoveDuplicatedMarker(c);
            Assert.Null(Next(a, 0));
            GameObject d = Marker("d", 1), e = Marker("e", 1), f = Marker("f", 1);
            handler.AddDuplicatedMarker(d, e);
            handler.AddDuplicatedMarker(a, f);
            Assert.Equal(new[] { "e0", "d0", "a0" }, new[] { Next(d, 0), Next(e, 0), Next(f, 0) });
        }
    }
}
