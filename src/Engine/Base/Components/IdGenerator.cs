/*
 * Hands out increasing ids: each read of CurrendId increments the counter and returns it, so the
 * first read gives 1.
 */
namespace Hotfix.Engine.Base.Components
{
    public class IdGenerator
    {
        private int _currentId;

        public int CurrendId
        {
            get { return ++_currentId; }
        }
    }

    public class IdGeneratorUL
    {
        private ulong _currentId;

        public ulong CurrendId
        {
            get { return ++_currentId; }
        }
        /// <summary>
        /// After SetCurrentId(10), GetCurrentId returns 10 and the next CurrendId read gives 11.
        /// </summary>
        public void SetCurrentId(ulong id)
        { _currentId = id; }
        public ulong GetCurrentId()
        {
            return _currentId;
        }
    }
}
