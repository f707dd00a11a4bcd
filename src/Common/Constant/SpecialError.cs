/*
 * Names error code 22010 as FBBINDERROR.
 */
namespace Hotfix.Common.Constant
{
    public static  class SpecialError
    {
        public const int FBBINDERROR = 22010;
    }
}
