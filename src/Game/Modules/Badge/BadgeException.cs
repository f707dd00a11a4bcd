/*
 * Exception types for the badge module: a base BadgeException, one for a tree node not found by
 * name, and one for a bad badge id, which prints null as "null".
 */
using System;

namespace Hotfix.Game.Modules.Badge
{
    public class BadgeException : Exception
    {
        public BadgeException(string message) : base(message)
        {
        }

        public BadgeException()
        {
        }
    }

    public class BadgeTreeNodeNotFoundException : BadgeException
    {
        public BadgeTreeNodeNotFoundException(string nodeName) : base(nodeName)
        {
        }
    }

    public class BadgeIdInvalidException : BadgeException
    {
        public BadgeIdInvalidException(string id) : base($"Invalid badge Id: {id ?? "null"}")
        {
        }
    }
}
