using UnityEngine;

/// <summary>
/// Base of each scene's main handler (HMainHandler, PMainHandler, MMainHandler, SMainHandler).
/// </summary>
public class MainHandler : MonoBehaviour
{
}
