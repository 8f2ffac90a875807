// Stand-in for Revit's API (assembly RevitAPIUI), used only to build the add-in here, where Revit
// is not installed. It holds just the members the add-in calls, with the shapes of Revit's own.
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result { Succeeded }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class ExternalCommandData
    {
        public UIApplication Application { get; set; }
    }

    public class UIApplication
    {
        public UIDocument ActiveUIDocument { get; set; }
    }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; }
        public Document Document { get; }
    }

    // With no Revit to show a dialog, the text goes to the console.
    public static class TaskDialog
    {
        public static void Show(string title, string mainInstruction) { Console.WriteLine(title + ": " + mainInstruction); }
    }
}
