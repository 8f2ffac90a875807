using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DalreTor.Views;

namespace DalreTor
{
    // Comando do Revit que abre a janela KIT ELE. Manual: a janela abre a própria Transaction.
    [Transaction(TransactionMode.Manual)]
    public class ComandoKitEle : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            new KitEleWindow(commandData.Application.ActiveUIDocument.Document).ShowDialog();
            return Result.Succeeded;
        }
    }
}
