using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;

namespace DalreTor.Views
{
    public partial class KitEleWindow : Window
    {
        // Characters that Revit refuses in view and filter names.
        private const string CaracteresProibidos = "\\:{}[]|;<>?`~";

        private readonly Document _doc;

        public KitEleWindow(Document doc)
        {
            InitializeComponent();
            _doc = doc;
        }

        // Troca os caracteres proibidos por "_", p.ex. "A:1" -> "A_1".
        private string NomeRevitSeguro(string nome)
        {
            foreach (char c in CaracteresProibidos)
                nome = nome.Replace(c, '_');
            return nome;
        }

        // Nome de vista ainda livre: "nome", senão "nome (2)", "nome (3)", ...
        private string NomeUnicoMapa(string nome)
        {
            HashSet<string> usados = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                foreach (View v in new FilteredElementCollector(_doc).OfClass(typeof(View)).Cast<View>())
                    usados.Add(v.Name);
            }
            catch { }
            string unico = nome;
            for (int i = 2; usados.Contains(unico); i++)
                unico = nome + " (" + i + ")";
            return unico;
        }

        // Padrão de preenchimento sólido do documento; InvalidElementId se não houver.
        private ElementId PadraoSolido()
        {
            try
            {
                FillPatternElement solido = new FilteredElementCollector(_doc)
                    .OfClass(typeof(FillPatternElement)).Cast<FillPatternElement>()
                    .FirstOrDefault(f => f.GetFillPattern().IsSolidFill);
                if (solido != null) return solido.Id;
            }
            catch { }
            return ElementId.InvalidElementId;
        }

        // Organiza a vista no navegador de projeto: Elétrica, ou Coordenação para um mapa.
        private void OrganizarVista(View vista, bool mapa)
        {
            try { vista.Discipline = mapa ? ViewDiscipline.Coordination : ViewDiscipline.Electrical; } catch { }
        }
    }
}
