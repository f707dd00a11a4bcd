/*
 * Audio playback contract with three channels: sound effects, music and voice. Each Play method
 * returns an int id that the matching Stop method takes, while sounds and music each also have a
 * mute toggle and a query for it.
 */
using Hotfix.Engine.Base;
using Hotfix.Engine.Manager;
using UnityEngine;

namespace Hotfix.Engine.Audio
{
    public interface IAudioManager : IClientManager, IBaseObject
    {
        // 音效
        int PlaySound(string path, float volume, bool loop, float startTime);
        void StopSound(int audioId);

        void MuteSound();
        void UnMuteSound();
        bool IsSoundMuted();

        // 音乐
        int PlayMusic(string path, float volume, bool loop);
        void StopMusic(int audioId);

        void StopCurrentMusic();

        // 静音
        void MuteMusic();
        void UnMuteMusic();
        bool IsMusicMuted();

        //配音
        int PlayVoice(string path, float volume, bool loop);
        void StopVoice(int audioId);
    }
}
