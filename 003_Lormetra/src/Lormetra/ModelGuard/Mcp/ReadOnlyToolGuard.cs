/*
 * Checks each ModelGuard AI tool before it may be added to the host, and throws
 * InvalidOperationException at the first rule it breaks. Verify checks the tool's name, its
 * read-only annotations, that it is not a development tool and that its class is in the tools
 * namespace. VerifyDependencies then inspects the types that the class and its base classes take
 * in constructors or hold in fields. Flatten breaks arrays and generic types into their parts, so
 * the namespace of each part is checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lormetra.Mcp.Protocol;
using Lormetra.Mcp.Tools;

namespace Lormetra.ModelGuard.Mcp
{
    public static class ReadOnlyToolGuard
    {
        private const string ToolsNamespace = "Lormetra.ModelGuard.Mcp";

        private const string ReadNamespace = "Lormetra.ModelGuard.Core.AgentRead";

        /// <summary>
        /// Declared-only members of every visibility, static and instance, so each private field in
        /// the chain is seen once, at the class that declares it.
        /// </summary>
        private const BindingFlags AllMembers = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static void Verify(IMcpTool tool)
        {
            if (tool == null)
            {
                throw new ArgumentNullException("tool");
            }
            ToolDefinition toolDefinition = tool.Definition;
            string name = toolDefinition.Name;
            // Name comparison is exact and case-sensitive.
            if (!ModelGuardToolNames.Allowed.Contains(name, StringComparer.Ordinal))
            {
                throw ReadOnlyToolGuard.Refused(name, "its name is not in the approved list of ModelGuard AI tools (D-48)");
            }
            // Fails if the read-only hint is off or the destructive hint is on.
            if (!toolDefinition.Annotations.ReadOnlyHint || toolDefinition.Annotations.DestructiveHint)
            {
                throw ReadOnlyToolGuard.Refused(name, "it is not marked read-only (readOnlyHint true, destructiveHint false)");
            }
            if (toolDefinition.DevelopmentOnly)
            {
                throw ReadOnlyToolGuard.Refused(name, "a development tool is not allowed here");
            }
            Type type = tool.GetType();
            // The namespace must equal ToolsNamespace exactly, so a class in a sub-namespace is
            // refused too.
            if (!string.Equals(type.Namespace, ToolsNamespace, StringComparison.Ordinal))
            {
                throw ReadOnlyToolGuard.Refused(name, "its class " + type.FullName + " is outside Lormetra.ModelGuard.Mcp");
            }
            ReadOnlyToolGuard.VerifyDependencies(type);
        }

        public static void VerifyDependencies(Type toolType)
        {
            Type type = toolType;
            // Walks the class and its base classes up to, but not including, object, so the shared
            // tool base and any base class from another assembly are checked as well.
            while (type != null && !(type == typeof(object)))
            {
                // Only constructor parameters and fields are inspected; a type used only inside a
                // method body is not seen.
                foreach (ConstructorInfo constructorInfo in type.GetConstructors(AllMembers))
                {
                    foreach (ParameterInfo parameterInfo in constructorInfo.GetParameters())
                    {
                        ReadOnlyToolGuard.Require(toolType, type, "constructor parameter " + parameterInfo.Name, parameterInfo.ParameterType);
                    }
                }
                foreach (FieldInfo fieldInfo in type.GetFields(AllMembers))
                {
                    ReadOnlyToolGuard.Require(toolType, type, "field " + fieldInfo.Name, fieldInfo.FieldType);
                }
                type = type.BaseType;
            }
        }

        private static void Require(Type tool, Type declaring, string what, Type dependency)
        {
            foreach (Type type in ReadOnlyToolGuard.Flatten(dependency))
            {
                string typeNamespace = type.Namespace ?? string.Empty;
                // Allowed namespaces are System, Lormetra.Mcp and their sub-namespaces, plus
                // exactly the read-model and tools namespaces. A type with no namespace gets an
                // empty string and is refused.
                if (!(typeNamespace == "System" || typeNamespace.StartsWith("System.", StringComparison.Ordinal) || typeNamespace == "Lormetra.Mcp" || typeNamespace.StartsWith("Lormetra.Mcp.", StringComparison.Ordinal) || typeNamespace == ReadNamespace || typeNamespace == ToolsNamespace))
                {
                    throw new InvalidOperationException("AI tool class " + tool.FullName + " is refused: " + declaring.Name + " has " + what + " of type " + type.FullName + ". A ModelGuard AI tool may depend on the read model only (D-48).");
                }
            }
        }

        private static IEnumerable<Type> Flatten(Type type)
        {
            // Array, by-ref and pointer types are checked through their element type.
            if (type.HasElementType)
            {
                foreach (Type elementType in ReadOnlyToolGuard.Flatten(type.GetElementType()))
                {
                    yield return elementType;
                }
            }
            else if (type.IsGenericType)
            {
                // A generic type yields its open definition and then the parts of each argument;
                // for example, List<string[]> gives List`1 and String.
                yield return type.GetGenericTypeDefinition();
                foreach (Type argument in type.GetGenericArguments())
                {
                    foreach (Type inner in ReadOnlyToolGuard.Flatten(argument))
                    {
                        yield return inner;
                    }
                }
            }
            else if (!type.IsGenericParameter)
            {
                // A generic parameter yields nothing, so only concrete types reach the namespace
                // check.
                yield return type;
            }
        }

        private static InvalidOperationException Refused(string name, string why)
        {
            return new InvalidOperationException("AI tool '" + name + "' is refused: " + why + ". ModelGuard AI tools only read (Lormetra.Mcp D-48); the AI server is not started.");
        }
    }
}
