/*
 * Builds one floor plan per distinct kit code, read from the "KIT ELE PECA" or "KIT ELE SUBPECA"
 * parameter. Each plan is cropped to the combined box of every coded element and colored by two
 * view filters: its own code in red with heavy lines, all other codes in grey. The two button
 * handlers call GerarPlantaGeral, which gathers the coded elements, their categories, the union of
 * their boxes, a level and a floor plan type. Then, in one transaction, it deletes earlier kit
 * plans and calls GerarUmaPlanta per code, which sets up the view through AjustarViewRange,
 * RecortarPlanta and the two filter finders. Filter errors reach the summary dialog through
 * _erroFiltro.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace DalreTor.Views
{
    public partial class KitEleWindow
    {
        /// <summary>
        /// Category ids compared directly in RecortarPlanta, both to hide the whole category and to
        /// match elements one by one.
        /// </summary>
        private const long CategoriaSistemaComandoId = -2008101L;
        private const long CategoriaCircuitosId = -2008037L;
        /// <summary>
        /// Margin in feet added on each side of the crop in RecortarPlanta; with 1.0 a box 6 ft
        /// wide becomes a crop 8 ft wide.
        /// </summary>
        private const double MargemPlantaFt = 1.0;
        /// <summary>
        /// Passed as the view scale, so the plans are drawn at 1:50.
        /// </summary>
        private const int EscalaPlanta = 50;

        // Last error of the filter helpers in a run, shown in the summary.
        private string _erroFiltro;

        // Gera 1 planta por código de peça (ou subpeça) do kit, no lugar das plantas anteriores.
        private void GerarPlantaGeral(bool porSub)
        {
            // The same parameter name drives both the search for pieces and the filter rules, so
            // pieces and subpieces never mix in one run.
            string nomeParam = porSub ? "KIT ELE SUBPECA" : "KIT ELE PECA";

            // Peças do kit: elementos (não tipos) com o código preenchido.
            List<Element> pecas = new List<Element>();
            List<string> codigos = new List<string>();
            // Only the first piece's parameter id is kept, and the filter rules for every code use
            // it.
            ElementId paramId = ElementId.InvalidElementId;
            try
            {
                foreach (Element el in new FilteredElementCollector(_doc).WhereElementIsNotElementType())
                {
                    Parameter p = el.LookupParameter(nomeParam);
                    string codigo = p?.AsString();
                    if (string.IsNullOrEmpty(codigo)) continue;
                    // p is not null here, because a null parameter gives a null string and the
                    // line above skips it.
                    if (pecas.Count == 0) paramId = p.Id;
                    pecas.Add(el);
                    codigos.Add(codigo);
                }
            }
            catch { }
            if (pecas.Count == 0)
            {
                TaskDialog.Show("KIT ELE", "Nenhum elemento com o parâmetro \"" + nomeParam + "\" preenchido.");
                return;
            }

            // These categories become the filter categories, so the filters only act on categories
            // that actually hold coded elements; pieces without a category are left out of this
            // list.
            List<ElementId> cats = pecas.Where(el => el.Category != null)
                .Select(el => el.Category.Id).Distinct().ToList();

            // One box around the boxes of all pieces; null when none has one.
            List<BoundingBoxXYZ> caixas = new List<BoundingBoxXYZ>();
            foreach (Element el in pecas)
            {
                try
                {
                    BoundingBoxXYZ b = el.get_BoundingBox(null);
                    if (b != null) caixas.Add(b);
                }
                catch { }
            }
            BoundingBoxXYZ bbox = null;
            if (caixas.Count > 0)
            {
                bbox = new BoundingBoxXYZ();
                // Each axis takes the smallest Min and largest Max over all boxes; boxes
                // (0,0,0)-(2,2,2) and (5,1,-1)-(6,3,1) give (0,0,-1)-(6,3,2).
                bbox.Min = new XYZ(caixas.Min(b => b.Min.X), caixas.Min(b => b.Min.Y), caixas.Min(b => b.Min.Z));
                bbox.Max = new XYZ(caixas.Max(b => b.Max.X), caixas.Max(b => b.Max.Y), caixas.Max(b => b.Max.Z));
            }

            // The level is chosen once, and every plan in the run uses it.
            ElementId nivelId = NivelParaPlanta(bbox);
            ElementId vftId = ElementId.InvalidElementId;
            try
            {
                ViewFamilyType vft = new FilteredElementCollector(_doc).OfClass(typeof(ViewFamilyType))
                    .Cast<ViewFamilyType>().FirstOrDefault(t => t.ViewFamily == ViewFamily.FloorPlan);
                if (vft != null) vftId = vft.Id;
            }
            catch { }

            int criadas = 0, semFiltro = 0, falhas = 0;
            _erroFiltro = null;
            try
            {
                // An exception inside the using block skips Commit, and disposing the transaction
                // rolls back everything, including the deletion of the old plans.
                using (Transaction t = new Transaction(_doc, "KIT ELE - Planta geral"))
                {
                    t.Start();
                    // The old plans go first, so a new run replaces them instead of adding " (2)" copies.
                    ApagarPlantasKit();
                    // Duplicates collapse to one plan per code and plans are made in ordinal text
                    // order; codes "B","A","B" give plans for "A" then "B".
                    foreach (string codigo in codigos.Distinct().OrderBy(c => c))
                    {
                        int filtros = GerarUmaPlanta(NomeRevitSeguro("KIT ELE - PLANTA-" + codigo), vftId, nivelId,
                            bbox, MargemPlantaFt, EscalaPlanta, cats, paramId, codigo, new Color(255, 0, 0), porSub);
                        // A negative result means the view itself could not be created; such a
                        // code adds nothing to criadas.
                        if (filtros < 0) { falhas++; continue; }
                        criadas++;
                        if (filtros == 0) semFiltro++;
                    }
                    t.Commit();
                }
            }
            catch (Exception ex)
            {
                TaskDialog.Show("KIT ELE", "Erro: " + ex.Message);
                return;
            }

            TaskDialog.Show("KIT ELE", "Plantas criadas: " + criadas
                + "\nSem filtro: " + semFiltro
                + "\nNão criadas: " + falhas
                + (_erroFiltro != null ? "\nErro do filtro: " + _erroFiltro : ""));
        }

        // Gera 1 planta com filtros da peça atual e das demais peças.
        private int GerarUmaPlanta(string nome, ElementId vftId, ElementId nivelId,
            BoundingBoxXYZ bbox, double margemFt, int escala,
            List<ElementId> cats, ElementId paramId, string codigo, Color cor, bool porSub)
        {
            ViewPlan plan;
            // Returns -1 only here, when the view cannot be created; every later failure still
            // leaves a plan.
            try { plan = ViewPlan.Create(_doc, vftId, nivelId); }
            catch { return -1; }
            OrganizarVista(plan, false);

            // Each setting sits in its own try so one refused setting does not stop the rest.
            // Clearing the template comes first so the settings and overrides below are not
            // governed by a template.
            try { plan.ViewTemplateId = ElementId.InvalidElementId; } catch { }
            // NomeUnicoMapa receives the already-sanitized name, so the final plan name may differ
            // from the prefix that ApagarPlantasKit searches for.
            try { plan.Name = NomeUnicoMapa(nome); } catch { }
            try { plan.DetailLevel = ViewDetailLevel.Fine; } catch { }
            try { plan.Scale = escala; } catch { }
            try { plan.DisplayStyle = DisplayStyle.ShadingWithEdges; } catch { }

            // Descrição da vista = código.
            try {
                Parameter pCodigo = plan.get_Parameter(BuiltInParameter.VIEW_DESCRIPTION);
                if (pCodigo != null && !pCodigo.IsReadOnly)
                    pCodigo.Set(codigo);
            } catch { }

            // The view range and crop are set before the filters; the crop is skipped when no
            // piece had a bounding box.
            AjustarViewRange(plan);
            if (bbox != null) RecortarPlanta(plan, bbox, margemFt);

            // When no solid pattern is found this is invalid, and the overrides below only change
            // line color and weight.
            ElementId pad = PadraoSolido();

            // FILTRO 1: peça atual do kit -> cor LINHA + padrão SÓLIDO.
            // Texto não é recolorido (continua na cor padrão da vista).
            string erroVerm;
            // The filter name carries the code, so each code gets its own filter, and later runs
            // reuse a filter by name instead of creating it again.
            ParameterFilterElement fVerm = AcharOuCriarFiltro(NomeRevitSeguro(PrefixoFiltro(porSub) + codigo), cats, paramId, codigo, out erroVerm);
            if (fVerm != null)
            {
                try
                {
                    // The contains check keeps AddFilter from being called on a filter already on
                    // the view.
                    if (!plan.GetFilters().Contains(fVerm.Id)) plan.AddFilter(fVerm.Id);
                    OverrideGraphicSettings o = new OverrideGraphicSettings();
                    o.SetProjectionLineColor(cor);
                    o.SetCutLineColor(cor);
                    // Only the current piece gets a heavier projection line; the grey filter keeps
                    // the default weight.
                    o.SetProjectionLineWeight(5);
                    if (pad != ElementId.InvalidElementId)
                    {
                        o.SetSurfaceForegroundPatternId(pad);
                        o.SetSurfaceForegroundPatternColor(cor);
                        o.SetCutForegroundPatternId(pad);
                        o.SetCutForegroundPatternColor(cor);
                    }
                    plan.SetFilterOverrides(fVerm.Id, o);
                }
                catch { }
            }

            // FILTRO 2: demais peças do kit -> cinza LINHA + padrão SÓLIDO.
            // Texto não é recolorido.
            string erroCinza;
            // The grey filter uses a name prefix different from the red one, so looking one up
            // never returns the other.
            ParameterFilterElement fCinza = AcharOuCriarFiltroDif(NomeRevitSeguro((porSub ? "KIT ELE DIM-SUB " : "KIT ELE DIM-PECA ") + codigo), cats, paramId, codigo, out erroCinza);
            if (fCinza != null)
            {
                try
                {
                    if (!plan.GetFilters().Contains(fCinza.Id)) plan.AddFilter(fCinza.Id);
                    Color cinzaC = new Color(90, 90, 90);
                    OverrideGraphicSettings o = new OverrideGraphicSettings();
                    o.SetProjectionLineColor(cinzaC);
                    o.SetCutLineColor(cinzaC);
                    if (pad != ElementId.InvalidElementId)
                    {
                        o.SetSurfaceForegroundPatternId(pad);
                        o.SetSurfaceForegroundPatternColor(cinzaC);
                        o.SetCutForegroundPatternId(pad);
                        o.SetCutForegroundPatternColor(cinzaC);
                    }
                    plan.SetFilterOverrides(fCinza.Id, o);
                }
                catch { }
            }

            // A plan missing either filter returns 0, so it counts as "Sem filtro", and the error is
            // kept for the summary.
            if (fVerm == null || fCinza == null)
            {
                // Only one message is kept per run; a later plan's error overwrites an earlier
                // one, and erroVerm wins when both failed.
                _erroFiltro = erroVerm ?? erroCinza;
                return 0;
            }
            // Otherwise the return value is the number of filters on the plan, which also counts
            // any filters it already had.
            try { return plan.GetFilters().Count; } catch { return 0; }
            }

        private string PrefixoFiltro(bool porSub)
        {
            // Name prefix of the EQUALS filters; the NOT EQUALS filters use the separate DIM
            // prefixes built in GerarUmaPlanta.
            return porSub ? "KIT ELE SUB " : "KIT ELE PECA ";
        }

        // Filtro com regra EQUALS -> peça atual.
        private ParameterFilterElement AcharOuCriarFiltro(string nome, List<ElementId> cats, ElementId paramId, string valor, out string erro)
        {
            erro = null;
            try
            {
                // Lookup is by name only and ignores case, so an existing filter with that name is
                // returned as it is, without checking its rule or categories.
                ParameterFilterElement existente = new FilteredElementCollector(_doc)
                    .OfClass(typeof(ParameterFilterElement)).Cast<ParameterFilterElement>()
                    .FirstOrDefault(f => f.Name.Equals(nome, StringComparison.OrdinalIgnoreCase));
                if (existente != null) return existente;
                // The rule matches elements whose parameter paramId holds exactly valor.
                FilterRule rule = ParameterFilterRuleFactory.CreateEqualsRule(paramId, valor);
                return ParameterFilterElement.Create(_doc, nome, cats,
                    new ElementParameterFilter(rule));
            }
            catch (Exception ex) { erro = ex.Message; return null; }
        }

        // Filtro com regra NOT EQUALS -> outras peças (NUNCA o código do atual).
        private ParameterFilterElement AcharOuCriarFiltroDif(string nome, List<ElementId> cats, ElementId paramId, string valor, out string erro)
        {
            erro = null;
            try
            {
                ParameterFilterElement existente = new FilteredElementCollector(_doc)
                    .OfClass(typeof(ParameterFilterElement)).Cast<ParameterFilterElement>()
                    .FirstOrDefault(f => f.Name.Equals(nome, StringComparison.OrdinalIgnoreCase));
                if (existente != null) return existente;
                // Same lookup and creation as AcharOuCriarFiltro, except the rule matches elements
                // whose value differs from valor.
                FilterRule rule = ParameterFilterRuleFactory.CreateNotEqualsRule(paramId, valor);
                return ParameterFilterElement.Create(_doc, nome, cats,
                    new ElementParameterFilter(rule));
            }
            catch (Exception ex) { erro = ex.Message; return null; }
        }

        private void AjustarViewRange(ViewPlan plan)
        {
            try
            {
                PlanViewRange vr = plan.GetViewRange();
                // Offsets are in feet from the plan's level: top at 10, cut at 9, bottom and view
                // depth both 1 ft below the level.
                vr.SetOffset(PlanViewPlane.TopClipPlane, 10.0);
                vr.SetOffset(PlanViewPlane.CutPlane, 9.0);
                vr.SetOffset(PlanViewPlane.BottomClipPlane, -1.0);
                vr.SetOffset(PlanViewPlane.ViewDepthPlane, -1.0);
                // If Revit rejects the range, the exception is swallowed and the view keeps its
                // default range.
                plan.SetViewRange(vr);
            }
            catch { }
        }

        // Recorta a planta pela bbox das peças no plano XY, com margem,
        // ajusta o recorte de anotações e oculta circuitos e sistemas de comando.
        private void RecortarPlanta(ViewPlan plan, BoundingBoxXYZ bbox, double margem)
        {
            try
            {
                BoundingBoxXYZ cb = plan.CropBox;
                // The crop box lives in its own coordinate frame, so the world points must be
                // mapped through this transform's inverse.
                Transform tr = cb.Transform;
                // Only the four XY corners are used, at Z 0; the crop's Z limits are kept from the
                // original box.
                XYZ[] pontos = new XYZ[]
                {
                    new XYZ(bbox.Min.X, bbox.Min.Y, 0),
                    new XYZ(bbox.Max.X, bbox.Min.Y, 0),
                    new XYZ(bbox.Max.X, bbox.Max.Y, 0),
                    new XYZ(bbox.Min.X, bbox.Max.Y, 0)
                };
                double xmin = double.MaxValue, ymin = double.MaxValue, xmax = double.MinValue, ymax = double.MinValue;
                foreach (XYZ p in pontos)
                {
                    XYZ local = tr.Inverse.OfPoint(p);
                    xmin = Math.Min(xmin, local.X); ymin = Math.Min(ymin, local.Y);
                    xmax = Math.Max(xmax, local.X); ymax = Math.Max(ymax, local.Y);
                }
                // Example with an identity transform: box X 2..8, Y 1..4 and margin 1 give crop
                // Min (1,0) and Max (9,5).
                cb.Min = new XYZ(xmin - margem, ymin - margem, cb.Min.Z);
                cb.Max = new XYZ(xmax + margem, ymax + margem, cb.Max.Z);
                plan.CropBox = cb;
                plan.CropBoxActive = true;
                // The crop limits the view, but its frame is not drawn on the plan.
                plan.CropBoxVisible = false;

                // The annotation crop is turned on, or the offsets below do nothing.
                try
                {
                    Parameter pRecorteAnot = plan.get_Parameter(BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE);
                    pRecorteAnot?.Set(1);
                }
                catch { }

                // Offsets do recorte de anotações
                try
                {
                    ViewCropRegionShapeManager mgr = plan.GetCropRegionShapeManager();
                    // Each offset is 0.02 ft, and each is set separately so that one refused value
                    // does not block the others.
                    try { mgr.LeftAnnotationCropOffset = 0.02; } catch { }
                    try { mgr.RightAnnotationCropOffset = 0.02; } catch { }
                    try { mgr.TopAnnotationCropOffset = 0.02; } catch { }
                    try { mgr.BottomAnnotationCropOffset = 0.02; } catch { }
                }
                catch { }

                // Hiding whole categories by id may fail in some views; the element pass below
                // also matches by category name and hides elements one at a time.
                try { plan.SetCategoryHidden(new ElementId(CategoriaSistemaComandoId), true); } catch { }
                try { plan.SetCategoryHidden(new ElementId(CategoriaCircuitosId), true); } catch { }

                try
                {
                    // The view-scoped collector only returns elements visible in the plan, so only
                    // those are considered.
                    List<ElementId> ocultar = new FilteredElementCollector(_doc, plan.Id)
                        .WhereElementIsNotElementType()
                        .Where(el =>
                        {
                            long catId = el.Category?.Id.Value ?? 0L;
                            string catNome = el.Category?.Name ?? "";
                            return catId == CategoriaSistemaComandoId || catId == CategoriaCircuitosId
                                || catNome.IndexOf("Sistema de comando", StringComparison.OrdinalIgnoreCase) >= 0
                                || catNome.IndexOf("Circuitos", StringComparison.OrdinalIgnoreCase) >= 0;
                        })
                        .Where(el =>
                        {
                            // Elements that cannot be hidden are removed first, because
                            // HideElements is given the whole list in one call.
                            try { return el.CanBeHidden(plan); }
                            catch { return false; }
                        })
                        .Select(el => el.Id).ToList();
                    if (ocultar.Count > 0) plan.HideElements(ocultar);
                }
                catch { }
            }
            catch { }
        }

        // Nível mais alto que não passa do menor Z das peças; senão o mais baixo.
        private ElementId NivelParaPlanta(BoundingBoxXYZ bbox)
        {
            try
            {
                // Levels are sorted by elevation so that First gives the lowest one as the
                // fallback.
                List<Level> niveis = new FilteredElementCollector(_doc).OfClass(typeof(Level))
                    .Cast<Level>().OrderBy(l => l.Elevation).ToList();
                if (niveis.Count == 0) return ElementId.InvalidElementId;
                // Without a bounding box the reference height is 0.
                double zMin = bbox != null ? bbox.Min.Z : 0;
                // Nível cujo Z bate com o menor Z (com 0.5pé de tolerância)
                Level escolhido = niveis.Where(l => l.Elevation <= zMin + 0.5)
                    .OrderByDescending(l => l.Elevation).FirstOrDefault();
                // Example with levels at 0, 10 and 20: zMin 9.7 allows levels up to 10.2 and picks
                // 10; zMin -3 matches none and falls back to 0.
                return (escolhido ?? niveis.First()).Id;
            }
            catch { return ElementId.InvalidElementId; }
        }

        /// <summary>
        /// Deletes every plan whose name starts with the kit prefix, ignoring case; it runs inside
        /// the caller's transaction and needs it open.
        /// </summary>
        private void ApagarPlantasKit()
        {
            try
            {
                List<ElementId> ids = new FilteredElementCollector(_doc)
                    .OfClass(typeof(ViewPlan)).Cast<ViewPlan>()
                    .Where(v => v.Name.StartsWith("KIT ELE - PLANTA-", StringComparison.OrdinalIgnoreCase)
                                && v.Id != _doc.ActiveView.Id)
                    .Select(v => v.Id).ToList();
                foreach (ElementId id in ids)
                {
                    // Each deletion has its own try, so one failed delete does not stop the
                    // others.
                    try { _doc.Delete(id); } catch { }
                }
            }
            catch { }
        }

        private void BtnPlantaGeralPecas_Click(object sender, RoutedEventArgs e)
        {
            // False selects the "KIT ELE PECA" parameter and the piece prefixes.
            GerarPlantaGeral(false);
        }

        private void BtnPlantaGeralSubpecas_Click(object sender, RoutedEventArgs e)
        {
            // True selects the "KIT ELE SUBPECA" parameter and the subpiece prefixes.
            GerarPlantaGeral(true);
        }
    }
}
