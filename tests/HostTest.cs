using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>A fresh save folder for each test; the host is not thread-safe, so tests run one by one.</summary>
[CollectionDefinition("host", DisableParallelization = true)]
public class HostCollection { }

[Collection("host")]
public abstract class HostTest : IDisposable
{
    protected readonly string Data = Path.Combine(Path.GetTempPath(), "sanguo-test-" + Guid.NewGuid().ToString("N"));
    protected readonly Host Game;

    protected HostTest(string platform = null)
    {
        Environment.SetEnvironmentVariable("SANGUO_DATA", Data);
        Game = new Host(platform);
    }

    public void Dispose() => Directory.Delete(Data, true);
}
