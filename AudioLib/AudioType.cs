/*
 * The container format of an audio stream, which tells StreamParsing and AudioFileInspector
 * whether to read it as wav or as mp3.
 */
using System;

namespace AudioLib
{
    public enum AudioType
    {
        Wave,
        MP3
    }
}
