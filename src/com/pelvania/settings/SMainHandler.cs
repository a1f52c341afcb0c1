/*
 * Extends MainHandler with nothing but a public SViewHandler reference.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using com.pelvania.common.localization;
using com.pelvania.common.server;
using com.pelvania.common.utils;

namespace com.pelvania.settings
{
    public class SMainHandler : MainHandler
    {
        public SViewHandler viewHandler;
    }
}
