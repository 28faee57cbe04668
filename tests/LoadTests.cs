/*
 * Checks that loading builds the model from ModelLayout. Each joint must sit under its listed
 * parent, where an empty parent means the model root, at its listed pivot. The light must hang
 * under the head, and only Kit materials may be used, the pit one included. The setup must hold
 * the prefab, take PoolWeight as its chance and be listed in tier 3 by default.
 */
using System.Linq;
using Traqueur;
using UnityEngine;
using Xunit;

public class LoadTests
{
    [Fact]
    public void LoadingBuildsTheModelAndRegistersIt()
    {
        Host.Load();
        Assert.Contains("Traqueur v1.1.1 loaded: enemy prefab built and registered with REPOLib.", Host.Log.ToString());

        Transform model = Plugin.Prefab.GetComponentsInChildren<Transform>(true).Single(t => t.name == "TraqueurModel");
        for (int i = 0; i < ModelLayout.Parts.Length; i++)
        {
            Transform joint = model.GetComponentsInChildren<Transform>(true).Single(t => t.name == ModelLayout.Parts[i]);
            string parent = ModelLayout.Parents[i];
            Assert.Equal(parent == "" ? "TraqueurModel" : parent, joint.parent.name);
            Assert.Equal(ModelLayout.Pivots[i], model.rotation * (joint.position - model.position));
        }
        Assert.Equal("head", model.GetComponentInChildren<Light>(true).transform.parent.name);
        var used = model.GetComponentsInChildren<MeshRenderer>(true).SelectMany(r => r.sharedMaterials).Distinct().ToList();
        Assert.All(used, m => Assert.Contains(m, Kit.Materials));
        Assert.Contains(Kit.Materials[PrefabBuilder.M_PIT], used);

        Assert.Same(Plugin.Prefab, Plugin.Setup.spawnObjects.Single().Prefab);
        Assert.Equal(Plugin.CfgPoolWeight.Value, Plugin.Setup.rarityPreset.chance);
        Assert.Contains(Plugin.Setup, EnemyDirector.instance.enemiesDifficulty3);
    }
}
