// Stand-in for BlazorApplicationInsights.ApplicationInsightsComponent: the telemetry component; renders nothing and sends nothing.
using Microsoft.AspNetCore.Components;

namespace BlazorApplicationInsights;

public class ApplicationInsightsComponent : ComponentBase
{
}
