// Stand-in for Revit's API (assembly RevitAPI), used only to build the add-in here, where Revit is
// not installed. It holds just the members the add-in calls, with the shapes of Revit's own, and
// does plain work: properties keep what is set, a Document keeps a list of its elements. No Revit
// rule is rebuilt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }
}

namespace Autodesk.Revit.DB
{
    public class ElementId
    {
        public ElementId(long value) { Value = value; }
        public long Value { get; }
        public static ElementId InvalidElementId => new ElementId(-1L);
        public override bool Equals(object obj) => obj is ElementId o && o.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    public class XYZ
    {
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    // Only a shift: the stand-in never rotates a view.
    public class Transform
    {
        internal XYZ Origin = new(0, 0, 0);
        public Transform Inverse => new Transform { Origin = new XYZ(-Origin.X, -Origin.Y, -Origin.Z) };
        public XYZ OfPoint(XYZ p) => new XYZ(p.X + Origin.X, p.Y + Origin.Y, p.Z + Origin.Z);
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = new XYZ(0, 0, 0);
        public XYZ Max { get; set; } = new XYZ(0, 0, 0);
        public Transform Transform { get; set; } = new Transform();
    }

    public class Color
    {
        internal readonly byte[] Rgb;
        public Color(byte red, byte green, byte blue) { Rgb = new[] { red, green, blue }; }
    }

    public enum BuiltInParameter { VIEW_DESCRIPTION, VIEWER_ANNOTATION_CROP_ACTIVE }

    public class Parameter
    {
        private object _valor;
        public ElementId Id { get; set; } = ElementId.InvalidElementId;
        public bool IsReadOnly { get; set; }
        /// <summary>
        /// Stores any value and returns true without checking IsReadOnly, while Revit refuses to
        /// set a read-only parameter; a value set as an int then reads back as null from AsString
        /// here.
        /// </summary>
        public bool Set(string value) { _valor = value; return true; }
        public bool Set(int value) { _valor = value; return true; }
        public string AsString() => _valor as string;
    }

    public class Category
    {
        public ElementId Id { get; set; }
        public string Name { get; set; }
    }

    public class Element
    {
        // Parameters by name; a built-in parameter goes under its enum name.
        internal readonly Dictionary<string, Parameter> Parametros = new();
        internal BoundingBoxXYZ Caixa { get; set; }
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public string Name { get; set; } = "";
        public Category Category { get; set; }
        public Parameter LookupParameter(string name) => Parametros.TryGetValue(name, out Parameter p) ? p : null;
        public Parameter get_Parameter(BuiltInParameter parameterId) => LookupParameter(parameterId.ToString());
        /// <summary>
        /// The view argument is ignored; the same stored box, null unless set, comes back for every
        /// view.
        /// </summary>
        public BoundingBoxXYZ get_BoundingBox(View view) => Caixa;
        /// <summary>
        /// Fixed true in this stub, while Revit answers per element and view.
        /// </summary>
        public bool CanBeHidden(View view) => true;
    }

    public class ElementType : Element { }

    public class Level : Element
    {
        public double Elevation { get; set; }
    }

    public class FillPattern
    {
        public bool IsSolidFill { get; set; }
    }

    public class FillPatternElement : Element
    {
        internal FillPattern Padrao = new();
        public FillPattern GetFillPattern() => Padrao;
    }

    public enum ViewFamily { FloorPlan }

    public class ViewFamilyType : ElementType
    {
        public ViewFamily ViewFamily { get; set; }
    }

    public enum ViewDetailLevel { Fine }
    public enum DisplayStyle { ShadingWithEdges }
    public enum ViewDiscipline { Coordination, Electrical }
    public enum PlanViewPlane { TopClipPlane, CutPlane, BottomClipPlane, ViewDepthPlane }

    public class PlanViewRange
    {
        internal readonly Dictionary<PlanViewPlane, double> Offsets = new();
        public void SetOffset(PlanViewPlane plane, double offset) { Offsets[plane] = offset; }
    }

    public class ViewCropRegionShapeManager
    {
        public double LeftAnnotationCropOffset { get; set; }
        public double RightAnnotationCropOffset { get; set; }
        public double TopAnnotationCropOffset { get; set; }
        public double BottomAnnotationCropOffset { get; set; }
    }

    public class OverrideGraphicSettings
    {
        internal Color ProjectionLineColor, CutLineColor, SurfaceForegroundPatternColor, CutForegroundPatternColor;
        internal ElementId SurfaceForegroundPatternId, CutForegroundPatternId;
        internal int ProjectionLineWeight;
        public OverrideGraphicSettings SetProjectionLineColor(Color color) { ProjectionLineColor = color; return this; }
        public OverrideGraphicSettings SetCutLineColor(Color color) { CutLineColor = color; return this; }
        public OverrideGraphicSettings SetProjectionLineWeight(int weight) { ProjectionLineWeight = weight; return this; }
        public OverrideGraphicSettings SetSurfaceForegroundPatternId(ElementId id) { SurfaceForegroundPatternId = id; return this; }
        public OverrideGraphicSettings SetSurfaceForegroundPatternColor(Color color) { SurfaceForegroundPatternColor = color; return this; }
        public OverrideGraphicSettings SetCutForegroundPatternId(ElementId id) { CutForegroundPatternId = id; return this; }
        public OverrideGraphicSettings SetCutForegroundPatternColor(Color color) { CutForegroundPatternColor = color; return this; }
    }

    public class View : Element
    {
        private readonly List<ElementId> _filtros = new();
        internal readonly Dictionary<ElementId, OverrideGraphicSettings> Overrides = new();
        internal readonly HashSet<ElementId> CategoriasOcultas = new();
        internal readonly HashSet<ElementId> Ocultos = new();
        private readonly ViewCropRegionShapeManager _recorte = new();
        public ElementId ViewTemplateId { get; set; } = ElementId.InvalidElementId;
        public ViewDetailLevel DetailLevel { get; set; }
        public int Scale { get; set; } = 100;
        public DisplayStyle DisplayStyle { get; set; }
        public ViewDiscipline Discipline { get; set; }
        public BoundingBoxXYZ CropBox { get; set; } = new BoundingBoxXYZ();
        public bool CropBoxActive { get; set; }
        public bool CropBoxVisible { get; set; }
        public ViewCropRegionShapeManager GetCropRegionShapeManager() => _recorte;
        public ICollection<ElementId> GetFilters() => _filtros.ToList();
        public void AddFilter(ElementId filterElementId) { _filtros.Add(filterElementId); }
        public void SetFilterOverrides(ElementId filterElementId, OverrideGraphicSettings overrideGraphicSettings) { Overrides[filterElementId] = overrideGraphicSettings; }
        public void SetCategoryHidden(ElementId categoryId, bool hide) { if (hide) CategoriasOcultas.Add(categoryId); else CategoriasOcultas.Remove(categoryId); }
        public void HideElements(ICollection<ElementId> elementIdSet) { Ocultos.UnionWith(elementIdSet); }
    }

    public class ViewPlan : View
    {
        private PlanViewRange _faixa = new();
        /// <summary>
        /// The view family type and level are ignored, so the new plan takes neither a name nor a
        /// level from them, unlike Revit, which builds the plan from both.
        /// </summary>
        public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId) => document.Adicionar(new ViewPlan());
        public PlanViewRange GetViewRange() => _faixa;
        public void SetViewRange(PlanViewRange newViewRange) { _faixa = newViewRange; }
    }

    public class FilterRule
    {
        internal ElementId ParametroId;
        internal string Valor;
        internal bool Diferente;
    }

    public static class ParameterFilterRuleFactory
    {
        public static FilterRule CreateEqualsRule(ElementId parameter, string value) => new FilterRule { ParametroId = parameter, Valor = value };
        public static FilterRule CreateNotEqualsRule(ElementId parameter, string value) => new FilterRule { ParametroId = parameter, Valor = value, Diferente = true };
    }

    public class ElementFilter { }

    public class ElementParameterFilter : ElementFilter
    {
        internal readonly FilterRule Regra;
        public ElementParameterFilter(FilterRule rule) { Regra = rule; }
    }

    public class ParameterFilterElement : Element
    {
        internal ElementFilter Filtro;
        /// <summary>
        /// The categories are dropped and the name is not checked for uniqueness, which Revit
        /// requires of filter names.
        /// </summary>
        public static ParameterFilterElement Create(Document document, string name, ICollection<ElementId> categories, ElementFilter elementFilter)
            => document.Adicionar(new ParameterFilterElement { Name = name, Filtro = elementFilter });
    }

    public class ElementSet { }

    public class Document
    {
        internal readonly List<Element> Elementos = new();
        private long _ultimoId;
        public View ActiveView { get; set; }

        internal T Adicionar<T>(T elemento) where T : Element
        {
            elemento.Id = new ElementId(++_ultimoId);
            Elementos.Add(elemento);
            return elemento;
        }

        public ICollection<ElementId> Delete(ElementId elementId)
            => Elementos.RemoveAll(e => e.Id == elementId) > 0 ? new List<ElementId> { elementId } : new List<ElementId>();
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> _elementos;

        // The view is not read: every element of the document counts as seen in it.
        public FilteredElementCollector(Document document) { _elementos = document.Elementos.ToList(); }
        public FilteredElementCollector(Document document, ElementId viewId) : this(document) { }
        public FilteredElementCollector OfClass(Type type) { _elementos = _elementos.Where(type.IsInstanceOfType); return this; }
        public FilteredElementCollector WhereElementIsNotElementType() { _elementos = _elementos.Where(e => !(e is ElementType)); return this; }
        public IEnumerator<Element> GetEnumerator() => _elementos.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Transaction : IDisposable
    {
        /// <summary>
        /// Empty bodies: nothing is checked, so the document can change with no open transaction,
        /// which Revit forbids; Revit's Start and Commit also return a TransactionStatus rather
        /// than void.
        /// </summary>
        public Transaction(Document document, string name) { }
        public void Start() { }
        public void Commit() { }
        public void Dispose() { }
    }
}
