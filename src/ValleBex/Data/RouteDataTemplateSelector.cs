/*
 * Chooses a list item template for each route stop from its RouteStatus, using templates set from
 * outside. The COMING, ACTUAL_DELIVERED, ACTUAL_PLANNED and CANCELED statuses each map to their
 * own template property, and every other status gets DefaultTemplate.
 */
using ValleBex.Model;
namespace ValleBex.Data;

public class RouteDataTemplateSelector : DataTemplateSelector
{
    public DataTemplate DoneTemplate { get; set; }
    public DataTemplate CanceledTemplate { get; set; }
    public DataTemplate IsDoingTemplate { get; set; }
    public DataTemplate WillBeDoneTemplate { get; set; }
    public DataTemplate DefaultTemplate { get; set; }
    public DataTemplate ComingTemplate { get; set; }
    public DataTemplate ActualDeliveredTemplate { get; set; }
    public DataTemplate ActualPlannedTemplate { get; set; }

    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
    {
        // The cast throws if the bound item is not a RouteStop, so this selector only suits lists
        // of route stops.
        var routeStop = (RouteStop)item;

        switch (routeStop.RouteStatus)
        {
            case RouteStop.Status.COMING: return ComingTemplate;
            case RouteStop.Status.ACTUAL_DELIVERED: return ActualDeliveredTemplate;
            case RouteStop.Status.ACTUAL_PLANNED: return ActualPlannedTemplate;
            case RouteStop.Status.CANCELED: return CanceledTemplate;
            // A template property that was never assigned comes back as null from this method.
            default: return DefaultTemplate;
        }

    }
}
