/*
 * Module lookup by Type or generic parameter, bulk activation, and Broadcast by method name with
 * variable arguments.
 */
using System;

namespace Hotfix.Engine.Module
{
    public interface IModuleManager
    {
        void ActivateModules();
        void DeactivateModules();
        ModuleBase GetModule(Type type);
        T GetModule<T>() where T : ModuleBase;
        void Broadcast(string methodName, params object[] args);
    }
}
