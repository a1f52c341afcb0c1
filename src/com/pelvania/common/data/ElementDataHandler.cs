using UnityEngine;

namespace com.pelvania.common.data
{
    /// <summary>
    /// Data of an element placed on a marker. When markers are duplicated, NextElement links the
    /// element to the same element on the next marker of the group.
    /// </summary>
    public class ElementDataHandler : MonoBehaviour
    {
        public GameObject NextElement { get; set; }
    }
}
