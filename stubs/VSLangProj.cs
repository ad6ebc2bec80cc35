// Stand-in for the IDE's SDK: the VSLangProj* automation types of C#/VB projects that src/ uses.
// The IDE stand-in's base project implements these interfaces.
using System.Collections;

namespace VSLangProj
{
    public interface VSProject
    {
        References References { get; }
        VSProjectEvents Events { get; }
    }

    public interface VSProjectEvents
    {
        ReferencesEvents ReferencesEvents { get; }
    }

    public delegate void _dispReferencesEvents_ReferenceAddedEventHandler(Reference pReference);

    /// <summary>
    /// Only ReferenceAdded is declared here; the SDK's ReferencesEvents also raises
    /// ReferenceRemoved and ReferenceChanged.
    /// </summary>
    public interface ReferencesEvents
    {
        event _dispReferencesEvents_ReferenceAddedEventHandler ReferenceAdded;
    }

    public interface References : IEnumerable
    {
        Reference Add(string bstrPath);
    }

    public interface Reference
    {
        string Name { get; }
        string Path { get; }
        void Remove();
    }

    public interface ProjectProperties
    {
        ProjectConfigurationProperties ActiveConfigurationSettings { get; }
        string OutputFileName { get; }
    }

    public interface ProjectConfigurationProperties
    {
        string OutputPath { get; }
        string IntermediatePath { get; }
    }
}

namespace VSLangProj2
{
    public interface Reference3 : VSLangProj.Reference
    {
        bool Resolved { get; }
    }
}




