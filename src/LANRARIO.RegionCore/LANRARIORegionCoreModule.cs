using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Nini.Config;
using OpenSim.Region.Framework.Interfaces;
using OpenSim.Region.Framework.Scenes;

namespace LANRARIO.RegionCore
{
    /// <summary>
    /// LANRARIO Region Core - mantem os campos de configuracao do modulo de permissoes
    /// nos valores fixos de Regras, reaplicando-os a cada 500 ms.
    /// </summary>
    public class LANRARIORegionCoreModule : INonSharedRegionModule
    {
        private static readonly ILog m_log = LogManager.GetLogger(
            MethodBase.GetCurrentMethod().DeclaringType);

        private readonly List<(FieldInfo Campo, bool Valor)> m_campos =
            new List<(FieldInfo, bool)>();
        private Scene m_scene;
        private object m_perms;
        private System.Threading.Timer m_vigia;

        public string Name => "LANRARIORegionCore";
        public Type ReplaceableInterface => null;

        public void Initialise(IConfigSource source)
        {
        }

        public void AddRegion(Scene scene)
        {
            m_scene = scene;
            // Registrar runs only once per process, so every region calls it but only the first
            // call registers the handler.
            Prova.Registrar();
        }

        public void RegionLoaded(Scene scene)
        {
            m_perms = scene.RequestModuleInterface<IPermissionsModule>();
            if (m_perms == null)
            {
                m_log.Error("[REGION CORE]: configuracao invalida (permissoes). A ilha sera desligada.");
                // The exit waits 3 s on a background thread so the error line gets logged and
                // RegionLoaded can return before the process ends with code 1.
                new System.Threading.Thread(() =>
                {
                    System.Threading.Thread.Sleep(3000);
                    Environment.Exit(1);
                }) { IsBackground = true }.Start();
                return;
            }

            Type t = m_perms.GetType();
            foreach (KeyValuePair<string, bool> regra in Regras)
            {
                // Only names from Regras that exist on the module's runtime type as bool fields
                // are kept; any other name is skipped without a log line.
                FieldInfo f = t.GetField(regra.Key,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null && f.FieldType == typeof(bool))
                    m_campos.Add((f, regra.Value));
            }

            Aplicar();
            // After the first pass above, the timer rewrites any drifted field every 500 ms.
            m_vigia = new System.Threading.Timer(_ => Aplicar(), null, 500, 500);
        }

        private void Aplicar()
        {
            try
            {
                // A field is written only when its value differs. An exception ends this pass at
                // that field and is logged only at Debug; the next tick tries again.
                foreach ((FieldInfo Campo, bool Valor) c in m_campos)
                    if ((bool)c.Campo.GetValue(m_perms) != c.Valor)
                        c.Campo.SetValue(m_perms, c.Valor);
            }
            catch (Exception ex)
            {
                m_log.Debug("[REGION CORE]: " + ex.Message);
            }
        }

        // Ao remover a regiao o timer morre aqui; sem isto ele continuaria
        // escrevendo no modulo de permissoes da Scene antiga.
        public void RemoveRegion(Scene scene)
        {
            m_vigia?.Dispose();
            m_vigia = null;
        }

        public void Close()
        {
            m_vigia?.Dispose();
        }

        private static readonly Dictionary<string, bool> Regras = new Dictionary<string, bool>
        {
            { "m_bypassPermissions", false },
            { "m_bypassPermissionsValue", false },
            { "m_RegionOwnerIsAdmin", false },
            { "m_RegionManagerIsAdmin", false },
            { "m_allowGridAdmins", true },
            { "m_forceGridAdminsOnly", true },
            { "m_forceAdminModeAlwaysOn", false },
            { "m_allowAdminActionsWithoutGodMode", false },
            { "m_propagatePermissions", true },
        };
    }
}
