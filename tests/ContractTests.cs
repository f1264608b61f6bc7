/*
 * Builds throwaway types at runtime with Reflection.Emit to check which method
 * PovUiContract.TrySelect accepts. It also calls NativeLiteralRules.CanRewrite with argument sets
 * that differ from an accepted set in a single place. Each false case changes just one input from
 * a passing one, so that input alone is shown to block patching.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using PoVKoreanAutoPatcher;
using Xunit;

/// <summary>The checks that decide whether a bridge may patch what it found.</summary>
public class ContractTests
{
    /// <summary>
    /// Every generated method is named "T" and its body only returns null; only the type name and
    /// each method's static flag, return type and parameter types vary between cases.
    /// </summary>
    private static Type Window(string name, params (bool Static, Type Returns, Type[] Parameters)[] methods)
    {
        // Each call defines a new dynamic assembly and module, so several cases can reuse the same
        // full type name with different methods.
        var module = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("W" + Guid.NewGuid().ToString("N")), AssemblyBuilderAccess.Run).DefineDynamicModule("W");
        var type = module.DefineType(name, TypeAttributes.Public);
        foreach (var method in methods)
        {
            var il = type.DefineMethod("T", MethodAttributes.Public | (method.Static ? MethodAttributes.Static : 0), method.Returns, method.Parameters).GetILGenerator();
            il.Emit(OpCodes.Ldnull);
            il.Emit(OpCodes.Ret);
        }
        return type.CreateType();
    }

    [Fact]
    public void PovUiContractTakesOnlyOneStaticStringToStringT()
    {
        var one = (true, typeof(string), new[] { typeof(string) });
        Assert.True(PovUiContract.TrySelect(Window("PovUI.EquipmentWindow", one), out var target));
        Assert.Equal("T", target.Name);
        Assert.False(PovUiContract.TrySelect(Window("PovUI.Other", one), out target));
        Assert.Null(target);
        // A second static "T" overload taking two strings on the same type makes selection fail,
        // so the match must be the only candidate, not the first one found.
        Assert.False(PovUiContract.TrySelect(Window("PovUI.EquipmentWindow", one, (true, typeof(string), new[] { typeof(string), typeof(string) })), out _));
        Assert.False(PovUiContract.TrySelect(Window("PovUI.EquipmentWindow", (false, typeof(string), new[] { typeof(string) })), out _));
        Assert.False(PovUiContract.TrySelect(Window("PovUI.EquipmentWindow", (true, typeof(object), new[] { typeof(string) })), out _));
        Assert.False(PovUiContract.TrySelect(Window("PovUI.EquipmentWindow", (true, typeof(string), new[] { typeof(int) })), out _));
        // A null type is answered with false rather than an exception.
        Assert.False(PovUiContract.TrySelect(null, out _));
    }

    [Fact]
    public void LegacyLiteralIsRewrittenOnlyWhenEveryCheckHolds()
    {
        Assert.True(NativeLiteralRules.CanRewrite("PassiveTree.UI.ItemTooltip", "Show", 1, 1, true, true, true, true, true, true));
        // Against the accepted call, the cases below raise the first count to 2, raise the second
        // count to 2, clear the second flag, and change the type name; each returns false.
        Assert.False(NativeLiteralRules.CanRewrite("PassiveTree.UI.ItemTooltip", "Show", 2, 1, true, true, true, true, true, true));
        Assert.False(NativeLiteralRules.CanRewrite("PassiveTree.UI.ItemTooltip", "Show", 1, 2, true, true, true, true, true, true));
        Assert.False(NativeLiteralRules.CanRewrite("PassiveTree.UI.ItemTooltip", "Show", 1, 1, true, false, true, true, true, true));
        Assert.False(NativeLiteralRules.CanRewrite("PassiveTree.UI.Other", "Show", 1, 1, true, true, true, true, true, true));
    }
}
