/*
 * Tags a view class with a music config id, MusicIdDef.None by default, which GetConfigId returns
 * as its int value.
 */
using System;
using Hotfix.Common.Constant;

namespace Hotfix.Engine.Views.Attributes
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class BackgroundMusicAttribute : Attribute
    {
        private readonly MusicIdDef _cfgId;

        public BackgroundMusicAttribute(MusicIdDef cfgId = MusicIdDef.None)
        {
            _cfgId = cfgId;
        }

        public int GetConfigId()
        {
            return (int) _cfgId;
        }
    }
}
