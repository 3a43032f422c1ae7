using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Mono.Cecil;
using Xunit;

namespace NorreVio.Tests.Host
{
    /// <summary>
    /// Mono has no WPF, but some of the main program's classes (the main view model) have fields of WPF types.
    /// So that those classes load, the WPF assemblies are answered with the .NET Framework
    /// reference assemblies copied beside the tests (wpfref/), loaded without their
    /// ReferenceAssembly mark: their types exist, their methods do nothing usable. No test calls
    /// into WPF.
    /// </summary>
    public sealed class WpfTypes
    {
        public WpfTypes()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wpfref", new AssemblyName(args.Name).Name + ".dll");
                if (!File.Exists(file)) return null;
                using (AssemblyDefinition assembly = AssemblyDefinition.ReadAssembly(file))
                using (var image = new MemoryStream())
                {
                    foreach (CustomAttribute mark in assembly.CustomAttributes.Where(a => a.AttributeType.Name == "ReferenceAssemblyAttribute").ToList())
                        assembly.CustomAttributes.Remove(mark);
                    assembly.Write(image);
                    return Assembly.Load(image.ToArray());
                }
            };
        }
    }

    [CollectionDefinition("NorreVio host", DisableParallelization = true)]
    public class NorreVioHostCollection : ICollectionFixture<WpfTypes> { }
}
