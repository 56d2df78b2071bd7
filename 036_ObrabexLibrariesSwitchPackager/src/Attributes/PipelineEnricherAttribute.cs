/*
 * Tags classes with a name; it may appear several times on one class and passes to subclasses.
 */
using System;

namespace Obrabex.Libraries.SwitchPackager.Attributes;

[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
public class PipelineEnricherAttribute : Attribute
{
    public string Name { get; }

    public PipelineEnricherAttribute(string name)
    {
        Name = name;
    }
}
