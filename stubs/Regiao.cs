// Stand-in do OpenSimulator (o host que carrega o modulo em cada regiao): a interface de
// modulo de regiao, a Scene e um modulo de permissoes simples, so com o que o modulo chama.
using System;
using System.Collections.Generic;
using Nini.Config;
using OpenSim.Region.Framework.Scenes;

namespace OpenSim.Region.Framework.Interfaces
{
    public interface INonSharedRegionModule
    {
        string Name { get; }
        Type ReplaceableInterface { get; }
        void Initialise(IConfigSource source);
        void AddRegion(Scene scene);
        void RegionLoaded(Scene scene);
        void RemoveRegion(Scene scene);
        void Close();
    }

    /// <summary>
    /// Empty here, unlike OpenSimulator's interface, which declares the permission checks.
    /// </summary>
    public interface IPermissionsModule
    {
    }
}

namespace OpenSim.Region.CoreModules
{
    using OpenSim.Region.Framework.Interfaces;

    /// <summary>Modulo de permissoes do host, com as chaves que Regras nomeia.</summary>
    public class PermissionsModule : IPermissionsModule
    {
        public bool m_bypassPermissions;
        public bool m_bypassPermissionsValue;
        public bool m_RegionOwnerIsAdmin;
        public bool m_RegionManagerIsAdmin;
        public bool m_allowGridAdmins;
        public bool m_forceGridAdminsOnly;
        public bool m_forceAdminModeAlwaysOn;
        public bool m_allowAdminActionsWithoutGodMode;
        public bool m_propagatePermissions;
    }
}

namespace OpenSim.Region.Framework.Scenes
{
    public class Scene
    {
        private readonly Dictionary<Type, object> m_modulos = new Dictionary<Type, object>();

        public void RegisterModuleInterface<T>(T modulo)
        {
            m_modulos[typeof(T)] = modulo;
        }

        public T RequestModuleInterface<T>()
        {
            return m_modulos.TryGetValue(typeof(T), out object modulo) ? (T)modulo : default;
        }
    }
}
