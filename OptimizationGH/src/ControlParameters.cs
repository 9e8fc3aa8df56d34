namespace OptimizationGH
{
    // ZalmeVan.Optimization.ControlParameters under the name the OptimizationGH files use (same static settings).
    public class ControlParameters : ZalmeVan.Optimization.ControlParameters { }
}
