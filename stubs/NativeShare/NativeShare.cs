// Stand-in for the phone's share sheet, reached through a native share plug-in (NativeShare): it
// keeps the pictures it was handed and, on the next frame, answers that they were shared.
using System.Collections.Generic;
using UnityEngine;

/// <summary>One share: the pictures to share and who hears the answer.</summary>
public class NativeShare
{
    /// <summary>The share sheet's answer.</summary>
    public enum ShareResult
    {
        Shared
    }

    public delegate void ShareResultCallback(ShareResult result, string shareTarget);

    private readonly List<Texture2D> _files = new List<Texture2D>();
    private ShareResultCallback _callback;

    public NativeShare AddFile(Texture2D texture)
    {
        _files.Add(texture);
        return this;
    }

    public NativeShare SetCallback(ShareResultCallback callback)
    {
        _callback = callback;
        return this;
    }

    /// <summary>Opens the share sheet with what was added; the player shares it at once.</summary>
    public void Share()
    {
        EngineLoop.Later(() =>
        {
            if (_callback != null)
            {
                _callback(ShareResult.Shared, null);
            }
        });
    }
}
