/*
 * Plays audio through Android's MediaPlayer, either from a raw resource found by its lowercased
 * name in the app's package or from a file path; null or empty names are ignored.
 */
using System;
using System.IO;
using Android.Content;
using Android.Content.Res;
using Android.Media;

namespace GALRALIX.Lib.Sound
{
    public class DSPlayWav
    {
        public DSPlayWav()
        {
        }
        public static void PlayWavResource(String wav, Context context)
        {
            if (wav == null || wav == "")
                return;
            // Any failure during lookup, creation or start is swallowed, so a missing resource
            // just plays nothing.
            try
            {
                Resources r = context.Resources;
                MediaPlayer mediaPlayer = MediaPlayer.Create(context, r.GetIdentifier(wav.ToLower(), "raw", context.PackageName));
                if (mediaPlayer != null)
                {
                    mediaPlayer.Start();
                }
            }
            catch
            {
            }
        }
        public static void PlayWavResource(Stream stream, bool closeStream)
        {
        }
        public static void PlayWavFile(String wav)
        {
            if (wav == null || wav == "")
                return;
            // Unlike the resource overload, errors from SetDataSource or the blocking Prepare
            // reach the caller.
            MediaPlayer player = new MediaPlayer();
            player.SetDataSource(wav);
            player.Prepare();
            player.Start();
        }
    }
}
