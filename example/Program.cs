// Stand-in do OpenSimulator para uma regiao: faz a parte do host, que carrega o modulo.
// -sempermissoes sobe a regiao sem modulo de permissoes.
using System;
using System.Reflection;
using LANRARIO.RegionCore;
using log4net;
using log4net.Config;
using OpenSim.Framework.Servers;
using OpenSim.Framework.Servers.HttpServer;
using OpenSim.Region.CoreModules;
using OpenSim.Region.Framework.Interfaces;
using OpenSim.Region.Framework.Scenes;

BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()));

// RegiaoTests polls localhost:9000, so this port must match.
MainServer.Instance = new BaseHttpServer(9000);
MainServer.Instance.Start();

Scene scene = new Scene();
// Without -sempermissoes the permissions module is registered;
// SemModuloDePermissoesEncerraComCodigo1 expects the region to exit with code 1 when it is absent.
if (Array.IndexOf(args, "-sempermissoes") < 0)
    scene.RegisterModuleInterface<IPermissionsModule>(new PermissionsModule());

LANRARIORegionCoreModule modulo = new LANRARIORegionCoreModule();
// Initialise, AddRegion and RegionLoaded run in the host's order, with null as the config source.
modulo.Initialise(null);
modulo.AddRegion(scene);
modulo.RegionLoaded(scene);

Console.WriteLine("Regiao carregada. Enter encerra.");
Console.ReadLine();
modulo.RemoveRegion(scene);
modulo.Close();
