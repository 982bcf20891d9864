// The other mods lacking a member, or not there. The plug-in takes the first loaded assembly of a mod's
// name and this process may hold the real stand-ins, so the example runs in a child process, from a copy
// of this folder where a generated StarlancerAI.dll / Mirage.dll, one member short, replaces the stand-in.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using Xunit;

public class ModsLackingTests
{
    /// <summary>
    /// Public, abstract and sealed together is how a static class is written in metadata, so the
    /// generated types have no instances and carry only static members.
    /// </summary>
    const TypeAttributes Static = TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed;

    /// <summary>
    /// Starts Example.dll with dotnet exec from dir and feeds it one fixed script on standard
    /// input, ending in quit. Closing the input stream after writing lets the child reach end of
    /// input. Reading all output before WaitForExit keeps the child from blocking on a full output
    /// pipe. The F2 spawn line must appear, so a missing message later means the check stayed
    /// silent, not that the run stopped early.
    /// </summary>
    static string Example(string dir, string args)
    {
        var p = Process.Start(new ProcessStartInfo("dotnet", "exec Example.dll " + args)
            { WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true });
        p.StandardInput.Write("wait 5\nf1\nwait 5\nf2\nwait 20\nhold y 30\nquit\n");
        p.StandardInput.Close();
        string output = p.StandardOutput.ReadToEnd();
        // WaitForExit returns false if the child is still running after 60 seconds, so the test
        // fails instead of hanging.
        Assert.True(p.WaitForExit(60000));
        Assert.Contains("Session: key F2: spawned", output);
        return output;
    }

    /// <summary>
    /// Every generated body only builds and throws a NotImplementedException; the bodies exist so
    /// the types can be created, and any call into them throws.
    /// </summary>
    static void Throws(ILGenerator il)
    {
        il.Emit(OpCodes.Newobj, typeof(NotImplementedException).GetConstructor(Type.EmptyTypes));
        il.Emit(OpCodes.Throw);
    }

    /// <summary>
    /// Defines a public instance method with a throwing body and returns its builder, which
    /// Property needs to attach it as a getter.
    /// </summary>
    static MethodBuilder Method(TypeBuilder t, string name, Type ret, params Type[] args)
    {
        var m = t.DefineMethod(name, MethodAttributes.Public, ret, args);
        Throws(m.GetILGenerator());
        return m;
    }

    // A class named as F# names it: Outer+Inner.
    static TypeBuilder Nested(ModuleBuilder mod, string outer, string inner)
    {
        // The outer type is finished at once and only the inner builder is returned, so each
        // caller must create the inner type itself.
        var o = mod.DefineType(outer, Static);
        o.CreateType();
        return o.DefineNestedType(inner, TypeAttributes.NestedPublic);
    }

    /// <summary>
    /// An object-typed, read-only property with no attributes; its getter follows the get_ naming
    /// pattern that reflection uses to pair an accessor with its property.
    /// </summary>
    static void Property(TypeBuilder t, string name) =>
        t.DefineProperty(name, 0, typeof(object), null).SetGetMethod(Method(t, "get_" + name, typeof(object)));

    /// <summary>
    /// The assembly is built against the core library of this process and saved as name.dll in dir,
    /// with the module named like the assembly.
    /// </summary>
    static void Save(string dir, string name, Action<ModuleBuilder> build)
    {
        var a = new PersistedAssemblyBuilder(new AssemblyName(name), typeof(object).Assembly);
        build(a.DefineDynamicModule(name));
        a.Save(Path.Combine(dir, name + ".dll"));
    }

    [Fact]
    public void ModsLackingAMemberAreNamedAndTheVoiceKeyStaysOff()
    {
        // Every DLL from the test output is copied, plus Example's runtimeconfig, which dotnet
        // exec needs to start Example.dll from this folder; Save runs after the copy.
        string dir = Directory.CreateTempSubdirectory("ccr-lacking-").FullName;
        foreach (var f in Directory.GetFiles(AppContext.BaseDirectory))
            if (f.EndsWith(".dll") || f.EndsWith("Example.runtimeconfig.json")) File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
        Save(dir, "StarlancerAI", mod =>
        {
            // Only three of the AI fix's lists are defined, as static IList fields; the weed list
            // is left out, and that is the member the first run expects to be named.
            var t = mod.DefineType("StarlancerAIFix.Patches.AIFix", Static);
            foreach (var n in new[] { "insideSpawnedEnemies", "outsideSpawnedEnemies", "daytimeSpawnedEnemies" })
                t.DefineField(n, typeof(IList), FieldAttributes.Public | FieldAttributes.Static);
            t.CreateType();
        });
        Save(dir, "Mirage", mod =>
        {
            // The Mirage types carry the packet constructor (int, byte[], int), AudioStream with
            // AllowedSenderId and both client RPCs, and MimicPlayer with MimickingPlayer and
            // MimicPlayer(int); there is no ResetMimicPlayer, which the second run expects to be
            // reported missing.
            var packet = Nested(mod, "Mirage.Domain.Audio.Packet", "OpusPacket");
            Throws(packet.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new[] { typeof(int), typeof(byte[]), typeof(int) }).GetILGenerator());
            var stream = Nested(mod, "Mirage.Unity.AudioStream", "AudioStream");
            Property(stream, "AllowedSenderId");
            Method(stream, "InitializeAudioReceiverClientRpc", typeof(void), typeof(int));
            Method(stream, "SendPacketClientRpc", typeof(void), packet);
            var mimic = Nested(mod, "Mirage.Unity.MimicPlayer", "MimicPlayer");
            Property(mimic, "MimickingPlayer");
            Method(mimic, "MimicPlayer", typeof(void), typeof(int));
            // A BaseUnityPlugin subclass with a BepInPlugin attribute whose version, 1.0.0, is the
            // one the expected problem line quotes.
            var plugin = mod.DefineType("Mirage.Plugin", TypeAttributes.Public, typeof(BaseUnityPlugin));
            plugin.SetCustomAttribute(new CustomAttributeBuilder(typeof(BepInPlugin).GetConstructors()[0], new object[] { "qwbarch.Mirage", "Mirage", "1.0.0" }));
            plugin.DefineDefaultConstructor(MethodAttributes.Public);
            // All four types are finished here, before Save writes the assembly.
            foreach (var t in new[] { packet, stream, mimic, plugin }) t.CreateType();
        });

        // Without the voice mod the key stays off and nothing is said about it.
        string output = Example(dir, "--ai-fix");
        Assert.Contains("[PROBLEM] Other mods: Starlancer AI Fix found, but it lacks weedSpawnedEnemies: the moon's power count may drop", output);
        Assert.DoesNotContain("Enemy voice", output);
        Assert.DoesNotContain("Talk as enemy", output);

        // With --voice-mod exactly one output line may mention the enemy voice, and it must be
        // this problem line, newline included.
        output = Example(dir, "--voice-mod");
        Assert.Single(output.Split('\n'), l => l.Contains("Enemy voice"));
        Assert.Contains("[PROBLEM] Enemy voice: Mirage 1.0.0 lacks what talking as the enemy needs, the key stays off; missing: ResetMimicPlayer\n", output);
        Assert.DoesNotContain("Talk as enemy", output);
        Directory.Delete(dir, true);
    }
}
