/*
 * Checks how duplicated markers chain their elements. Elements at the same child index on grouped
 * markers point to each other through NextElement in a ring, and new elements join that ring.
 * Removing a marker shrinks the ring, and removing the last pair dissolves it. Marker builds a
 * marker with numbered elements, and Next reads the name of the element that one links to, or
 * null.
 */
using com.pelvania.common.data;
using Tests.Projects;
using UnityEngine;
using Xunit;

namespace Tests.Blackboard
{
    public class DuplicatedConceptsTests
    {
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

        /// <summary>
        /// Index follows child order, and the null-conditional gives null for an element that is
        /// not linked.
        /// </summary>
        private static string Next(GameObject _marker, int _index) => _marker.GetComponentsInChildren<ElementDataHandler>()[_index].NextElement?.name;

        [Fact]
        public void DuplicatedMarkersLinkSameIndexElementsInARing()
        {
            Host.Reset();
            DuplicatedConceptsHandler handler = new GameObject("Duplicates").AddComponent<DuplicatedConceptsHandler>();
            GameObject a = Marker("a", 2), b = Marker("b", 2), c = Marker("c", 2);
            handler.AddDuplicatedMarker(a, b);
            handler.AddDuplicatedMarker(b, c);
            // Each element points at the same index on the marker before it in the ring: a to c, b
            // to a, c to b.
            Assert.Equal(new[] { "c0", "c1", "a0", "a1", "b0", "b1" }, new[] { Next(a, 0), Next(a, 1), Next(b, 0), Next(b, 1), Next(c, 0), Next(c, 1) });

            // A new element is linked, once its peers exist, to the previous marker's as well.
            foreach (GameObject marker in new[] { a, b, c })
                handler.AddElementToMarker(marker, Element(marker, marker.name + "2"));
            Assert.Equal(new[] { "c2", "a2", "b2" }, new[] { Next(a, 2), Next(b, 2), Next(c, 2) });

            handler.RemoveDuplicatedMarker(b);
            // Without b, the elements of a and c point at each other.
            Assert.Equal(new[] { "c0", "c2", "a0", "a2" }, new[] { Next(a, 0), Next(a, 2), Next(c, 0), Next(c, 2) });

            // The last pair undone frees the group.
            handler.RemoveDuplicatedMarker(c);
            Assert.Null(Next(a, 0));
            GameObject d = Marker("d", 1), e = Marker("e", 1), f = Marker("f", 1), g = Marker("g", 1);
            handler.AddDuplicatedMarker(d, e);
            handler.AddDuplicatedMarker(f, g);
            // Separate pairs form separate groups: d links to e and f to g, never across.
            Assert.Equal(new[] { "e0", "g0" }, new[] { Next(d, 0), Next(f, 0) });
        }
    }
}
