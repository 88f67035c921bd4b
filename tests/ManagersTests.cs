/*
 * Checks the Managers registry's dependency ordering with three small MonoBehaviours. Their
 * Dependency attributes chain ScreenLikeManager to AudioLikeManager to EventLikeManager, and each
 * logs its Awake into the shared mAwakeOrder list. StartRegistry builds a registry from prefabs of
 * the given types. The tests then load it asynchronously or synchronously, or build a
 * DependencyNode directly.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Core;
using UnityEngine;
using Xunit;

public class ManagersTests : IDisposable
{
    /// <summary>
    /// Static so the nested managers can append to it; the constructor clears it before each test.
    /// </summary>
    static readonly List<string> mAwakeOrder = new List<string>();

    [Dependency(typeof(AudioLikeManager))]
    class ScreenLikeManager : MonoBehaviour
    {
        void Awake() { mAwakeOrder.Add(GetType().Name); }
    }

    [Dependency(typeof(EventLikeManager))]
    class AudioLikeManager : MonoBehaviour
    {
        void Awake() { mAwakeOrder.Add(GetType().Name); }
    }

    class EventLikeManager : MonoBehaviour
    {
        void Awake() { mAwakeOrder.Add(GetType().Name); }
    }

    public ManagersTests()
    {
        World.Clear();
        mAwakeOrder.Clear();
    }

    public void Dispose()
    {
        Engine.Reset();
    }

    static Managers StartRegistry(params Type[] aManagerTypes)
    {
        var lPrefabs = new List<GameObject>();
        foreach (Type lType in aManagerTypes)
            lPrefabs.Add(GameObject.CreatePrefab(lType.Name, lType));
        // The object stays inactive until the private m_ManagerPrefabs field is filled by
        // reflection, so the registry's Awake does not run before the field is set. One engine
        // step then lets it start.
        var lObject = new GameObject("Managers");
        lObject.SetActive(false);
        Managers lManagers = lObject.AddComponent<Managers>();
        typeof(Managers).GetField("m_ManagerPrefabs", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(lManagers, lPrefabs.ToArray());
        lObject.SetActive(true);
        Engine.Step(0.02f);
        return lManagers;
    }

    [Fact]
    public void AsyncLoadCreatesManagersAfterWhatTheyDependOn()
    {
        // The types are given in reverse dependency order, yet the expected Awake order is Event,
        // Audio, Screen, each after what it depends on, with Audio as the middle child.
        Managers lRegistry = StartRegistry(typeof(ScreenLikeManager), typeof(AudioLikeManager), typeof(EventLikeManager));
        Assert.True(Managers.IsReady());

        AsyncManagersLoadInfo lLoad = Managers.LoadAsync(true);
        var lProgress = new List<float>();
        for (int i = 0; i < 20 && !lLoad.IsDone; ++i)
        {
            lProgress.Add(lLoad.Progress);
            Engine.Step(0.02f);
        }

        Assert.True(lLoad.IsDone);
        Assert.True(Managers.IsLoaded());
        Assert.Equal(new[] { "EventLikeManager", "AudioLikeManager", "ScreenLikeManager" }, mAwakeOrder);
        Assert.Equal(3, lRegistry.transform.childCount);
        Assert.Equal("AudioLikeManager", lRegistry.transform.GetChild(1).name);
        // Progress is recorded before each of up to 20 steps and must include 1/3, one of the
        // three managers created. A second LoadAsync on a loaded registry is done at once.
        Assert.Contains(1 / 3f, lProgress);
        Assert.True(Managers.LoadAsync(true).IsDone);
    }

    [Fact]
    public void AMissingDependencyStopsTheLoad()
    {
        StartRegistry(typeof(ScreenLikeManager), typeof(EventLikeManager));

        // Without AudioLikeManager, Load throws with a message naming the missing type and leaves
        // the registry not loaded.
        Exception lError = Assert.Throws<Exception>(() => Managers.Load(true));

        Assert.Contains("AudioLikeManager not found", lError.Message);
        Assert.False(Managers.IsLoaded());
    }

    [Fact]
    public void ATwoWayDependencyIsRefused()
    {
        var lNode = new DependencyNode(null, typeof(ScreenLikeManager));
        lNode.SetParent(typeof(AudioLikeManager));

        // Setting Audio as a child after it is already the parent would make a cycle, so the call
        // throws and the node keeps its parent with no child.
        Assert.Throws<Exception>(() => lNode.SetChild(typeof(AudioLikeManager)));
        Assert.True(lNode.HaveParent);
        Assert.False(lNode.HaveChild);
    }
}
