// Stand-in for Fusion's weaver: in the assembly given, each [Rpc] method whose targets are exactly
// RpcTargets.InputAuthority first returns unless this peer has input authority over the object.
// Usage: Weaver <assembly> <folder of Fusion.dll>. An assembly already woven is left as it is.
using System;
using System.Linq;
using Fusion;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

var resolver = new DefaultAssemblyResolver();
resolver.AddSearchDirectory(args[1]);
bool woven = false;
using (var module = ModuleDefinition.ReadModule(args[0], new ReaderParameters { ReadWrite = true, ReadSymbols = true, AssemblyResolver = resolver }))
{
    var networkBehaviour = module.GetTypeReferences().First(type => type.FullName == "Fusion.NetworkBehaviour");
    var hasInputAuthority = new MethodReference("get_HasInputAuthority", module.TypeSystem.Boolean, networkBehaviour) { HasThis = true };
    foreach (var method in module.GetTypes().SelectMany(type => type.Methods))
    {
        var rpc = method.CustomAttributes.FirstOrDefault(attribute => attribute.AttributeType.FullName == "Fusion.RpcAttribute");
        if (rpc == null || (RpcTargets)(int)rpc.ConstructorArguments[1].Value != RpcTargets.InputAuthority) continue;
        if (method.Body.Instructions.ElementAtOrDefault(1)?.Operand is MethodReference called && called.Name == hasInputAuthority.Name) continue;
        var first = method.Body.Instructions[0];
        method.Body.SimplifyMacros();
        var il = method.Body.GetILProcessor();
        il.InsertBefore(first, il.Create(OpCodes.Ldarg_0));
        il.InsertBefore(first, il.Create(OpCodes.Call, hasInputAuthority));
        il.InsertBefore(first, il.Create(OpCodes.Brtrue, first));
        il.InsertBefore(first, il.Create(OpCodes.Ret));
        method.Body.OptimizeMacros();
        woven = true;
    }
    if (woven) module.Write(new WriterParameters { WriteSymbols = true });
}
Console.WriteLine(woven ? $"Weaver: {args[0]} woven" : $"Weaver: {args[0]} already woven");
