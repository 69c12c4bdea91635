using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using LANRARIO.RegionCore;
using OpenSim.Region.CoreModules;
using OpenSim.Region.Framework.Interfaces;
using OpenSim.Region.Framework.Scenes;
using Xunit;

public class TravaTests
{
    [Fact]
    public void ChavesVoltamAosValoresDeRegrasAteRemoveRegion()
    {
        // Regras is private static. Its keys are PermissionsModule field names, and its values are
        // what the module enforces.
        var regras = (Dictionary<string, bool>)typeof(LANRARIORegionCoreModule)
            .GetField("Regras", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        PermissionsModule perms = new PermissionsModule();
        // Every field starts opposite its rule, so the asserts below prove the module rewrote each
        // one.
        foreach (KeyValuePair<string, bool> regra in regras)
            typeof(PermissionsModule).GetField(regra.Key).SetValue(perms, !regra.Value);
        Scene scene = new Scene();
        scene.RegisterModuleInterface<IPermissionsModule>(perms);
        LANRARIORegionCoreModule modulo = new LANRARIORegionCoreModule();
        modulo.Initialise(null);
        modulo.AddRegion(scene);
        modulo.RegionLoaded(scene);

        foreach (KeyValuePair<string, bool> regra in regras)
            Assert.Equal(regra.Value, typeof(PermissionsModule).GetField(regra.Key).GetValue(perms));

        // A change made after load is undone within 1.5 s, so the module keeps reapplying Regras.
        perms.m_bypassPermissions = true;
        Thread.Sleep(1500);
        Assert.False(perms.m_bypassPermissions);

        modulo.RemoveRegion(scene);
        // After RemoveRegion the change must survive, so the module has stopped reapplying.
        Thread.Sleep(100);
        perms.m_bypassPermissions = true;
        Thread.Sleep(1500);
        Assert.True(perms.m_bypassPermissions);
    }
}
