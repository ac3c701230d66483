// Stand-in for Fusion's weaver: in the assembly given, each [Rpc] method whose targets are exactly
// RpcTargets.InputAuthority first returns unless this peer has input authority over the object, and
// an [Rpc] method's RpcInfo parameter is given this peer's local player as its source.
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
    var runner = module.ImportReference(typeof(SimulationBehaviour).GetProperty(nameof(SimulationBehaviour.Runner)).GetMethod);
    var fromLocal = module.ImportReference(typeof(RpcInfo).GetMethod(nameof(RpcInfo.FromLocal)));
    foreach (var method in module.GetTypes().SelectMany(type => type.Methods))
    {
        var rpc = method.CustomAttributes.FirstOrDefault(attribute => attribute.AttributeType.FullName == "Fusion.RpcAttribute");
        var info = method.Parameters.FirstOrDefault(parameter => parameter.ParameterType.FullName == "Fusion.RpcInfo");
        if (rpc != null && info != null && !method.Body.Instructions.Any(instruction => instruction.Operand is MethodReference call && call.Name == fromLocal.Name))
        {
            Prepend(method, (il, first) => [il.Create(OpCodes.Ldarg_0), il.Create(OpCodes.Call, runner), il.Create(OpCodes.Call, fromLocal), il.Create(OpCodes.Starg, info)]);
        }
        if (rpc == null || (RpcTargets)(int)rpc.ConstructorArguments[1].Value != RpcTargets.InputAuthority) continue;
        if (method.Body.Instructions.ElementAtOrDefault(1)?.Operand is MethodReference called && called.Name == hasInputAuthority.Name) continue;
        Prepend(method, (il, first) => [il.Create(OpCodes.Ldarg_0), il.Create(OpCodes.Call, hasInputAuthority), il.Create(OpCodes.Brtrue, first), il.Create(OpCodes.Ret)]);
    }
    if (woven) module.Write(new WriterParameters { WriteSymbols = true });
}
Console.WriteLine(woven ? $"Weaver: {args[0]} woven" : $"Weaver: {args[0]} already woven");

// Puts the instructions that code gives (handed the method's first instruction) before that one.
void Prepend(MethodDefinition method, Func<ILProcessor, Instruction, Instruction[]> code)
{
    var first = method.Body.Instructions[0];
    method.Body.SimplifyMacros();
    var il = method.Body.GetILProcessor();
    foreach (var instruction in code(il, first)) il.InsertBefore(first, instruction);
    method.Body.OptimizeMacros();
    woven = true;
}
