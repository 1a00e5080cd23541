/*
 * Compiles C# source at run time into a DLL held in memory and loads it into the current
 * application domain. Both overloads parse the source into syntax trees and reference every loaded
 * assembly that is not dynamic and has a file on disk. If emitting fails, they return null and
 * pass back the error diagnostics through the out parameter. If it succeeds, the assembly is
 * returned and the out parameter stays null. The overload that takes file paths also saves the
 * compiled image to disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;

namespace SCADA.CommonLib.Helper
{
    public static class RoslynHelper
    {
        /// <summary>
        /// Each path is read and parsed with that path attached, so every diagnostic points to its
        /// own source file.
        /// </summary>
        public static Assembly GenerateAssemblyFromCode(List<string> codeFiles, string assemblyFileName,out IEnumerable<Microsoft.CodeAnalysis.Diagnostic> complilationResult)
        {
            complilationResult = null;
            Assembly assembly = null;
            // 代码的抽象语法树 
            SyntaxTree[] syntaxTrees = codeFiles.Select(t => CSharpSyntaxTree.ParseText(File.ReadAllText(t), path: t)).ToArray();


            // Assembly Name, temp name
            string assemblyName;
            // An empty name falls back to a random one, which is also the name used when the image
            // is saved below.
            if (string.IsNullOrEmpty(assemblyFileName))
            {
                assemblyName = Path.GetRandomFileName();
            }
            else
            {
                assemblyName = assemblyFileName;

            }


            // Only assemblies that are already loaded become references, so code that uses a
            // library not yet loaded fails to compile.
            var references = AppDomain.CurrentDomain.GetAssemblies().Where(t => t.IsDynamic == false && !string.IsNullOrEmpty(t.Location))
                           .Select(x => MetadataReference.CreateFromFile(x.Location)).ToList();

            // 编译 
            CSharpCompilation compilation = CSharpCompilation.Create(
                assemblyName,
                syntaxTrees: syntaxTrees,
                references: references,
                options: new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));

            using (var ms = new MemoryStream())
            {
                EmitResult result = compilation.Emit(ms);
                if (!result.Success)
                {

                    
                    // Warnings promoted to errors count as failures along with real errors, while
                    // plain warnings are dropped.
                    IEnumerable<Microsoft.CodeAnalysis.Diagnostic> failures = result.Diagnostics.Where(
                          diagnostic => diagnostic.IsWarningAsError || diagnostic.Severity == DiagnosticSeverity.Error);

                    complilationResult = failures.ToList();
                }
                else
                {
                    // Rewinding is needed for CopyTo below, because ToArray copies the whole
                    // buffer whatever the current position is.
                    ms.Seek(0, SeekOrigin.Begin);
                    assembly = Assembly.Load(ms.ToArray());

                    // assemblyName is never empty at this point. So the image is always written to
                    // a file with the assembly's name, relative to the current directory, and
                    // FileMode.Create replaces any existing file of that name.
                    if (!string.IsNullOrEmpty(assemblyName))
                    {
                        using (FileStream file = new FileStream(assemblyName, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            ms.CopyTo(file);
                        }
                    }
                }
            }
            return assembly;
        }

        public static Assembly GenerateAssemblyFromCode(string code, string assemblyFileName,out IEnumerable<Microsoft.CodeAnalysis.Diagnostic> complilationResult)
        {
            complilationResult = null;
            Assembly assembly = null;
            // 代码的抽象语法树 
            SyntaxTree syntaxTree = CSharpSyntaxTree.ParseText(code);

            // Assembly Name, temp name
            string assemblyName;
            if (string.IsNullOrEmpty(assemblyFileName))
            {
                assemblyName = Path.GetRandomFileName();
            }
            else
            {
                // Here the name only labels the compiled assembly, since this overload writes
                // nothing to disk.
                assemblyName = assemblyFileName;

            }


            var references = AppDomain.CurrentDomain.GetAssemblies().Where(t => t.IsDynamic == false && !string.IsNullOrEmpty(t.Location))
                           .Select(x => MetadataReference.CreateFromFile(x.Location)).ToList();

            // 编译 
            CSharpCompilation compilation = CSharpCompilation.Create(
                assemblyName,
                syntaxTrees: new[] { syntaxTree },
                references: references,
                options: new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));

            using (var ms = new MemoryStream())
            {
                EmitResult result = compilation.Emit(ms);
                if (!result.Success)
                {
                  
                    IEnumerable<Microsoft.CodeAnalysis.Diagnostic> failures = result.Diagnostics.Where(
                          diagnostic => diagnostic.IsWarningAsError || diagnostic.Severity == DiagnosticSeverity.Error);

                    complilationResult = failures.ToList();
                }
                else
                {
                    ms.Seek(0, SeekOrigin.Begin);
                    assembly = Assembly.Load(ms.ToArray());
                }
            }
            return assembly;
        }

    }
}
