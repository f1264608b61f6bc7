/*
 * Checks by reflection that a type is exactly PovUI.EquipmentWindow and has one usable static
 * method named T that takes a single string and returns a string. TrySelect hands back that
 * method, or returns false with target left null.
 */
using System;
using System.Reflection;

namespace PoVKoreanAutoPatcher;

public static class PovUiContract
{
    public static bool TrySelect(Type type, out MethodInfo target)
    {
        target = null;
        if (type == null || type.FullName != "PovUI.EquipmentWindow" || type.ContainsGenericParameters)
        {
            return false;
        }

        MethodInfo candidate = null;
        var overloadCount = 0;
        var flags = BindingFlags.Public | BindingFlags.NonPublic |
                    BindingFlags.Static | BindingFlags.Instance;
        // GetMethods without DeclaredOnly also returns inherited non-private instance methods, so
        // an inherited T raises the overload count, and a lone inherited one fails the
        // DeclaringType check.
        foreach (var method in type.GetMethods(flags))
        {
            if (method.Name != "T")
            {
                continue;
            }
            candidate = method;
            overloadCount++;
        }

        if (overloadCount != 1 || candidate == null || candidate.DeclaringType != type ||
            !candidate.IsStatic || candidate.IsAbstract || candidate.ContainsGenericParameters ||
            candidate.ReturnType != typeof(string) ||
            (candidate.CallingConvention & CallingConventions.VarArgs) != 0)
        {
            return false;
        }

        var parameters = candidate.GetParameters();
        // GetMethodBody returns null for methods with no IL body, such as extern ones, so those
        // are refused as well.
        if (parameters.Length != 1 || parameters[0].ParameterType != typeof(string) ||
            parameters[0].IsOut || candidate.GetMethodBody() == null)
        {
            return false;
        }

        target = candidate;
        return true;
    }
}
