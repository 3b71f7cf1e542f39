using Welririx.Core.Business;

namespace Welririx.WorkManagement
{
    /// <summary>A work order; on a roadway it covers the stretch from LinearFromFeet to LinearToFeet.</summary>
    public interface IWorkOrder : IComponent
    {
        int WorkOrderNumber { get; set; }
        double LinearFromFeet { get; }
        double LinearToFeet { get; }
    }
}
