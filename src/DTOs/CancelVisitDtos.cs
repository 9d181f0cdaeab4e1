namespace GARDENOR.LIS.AntiCorruption.DTOs;

/// <summary>A request from the external system to cancel an order or some of its services.</summary>
public class ExternalCancelVisitAnalysisDto
{
    public Guid ExternalOrderId { get; set; }
    public string ExternalOrderCode { get; set; }
    public bool IsCancelOrder { get; set; }
    public string OrderCancelReason { get; set; }
    public List<ExternalVisitServiceDto> CanceledServices { get; set; }
    public List<ExternalVisitServiceDto> Services { get; set; }
}

/// <summary>What a cancellation gives back to the external system.</summary>
public class CancelVisitAnalysisResultDto
{
    public bool Success { get; set; }
    public string OrderCode { get; set; }
    public List<string> ServicesCodes { get; set; }
    public string ErrorMessage { get; set; }
}

/// <summary>A cancellation in lab terms: the visit, its analyses to delete and those to keep.</summary>
public class CancelVisitAnalysisDto
{
    public long VisitId { get; set; }
    public int PricePlanId { get; set; }
    public int PaymentMethodId { get; set; }
    /// <summary>JSON list of the analyses to delete: [{"f1":"analysisId","f2":"reason"}].</summary>
    public string DeletedAnalyses { get; set; }
    public List<SelectedAnalysesWithCountLisDTO> SelectedAnalysesWithCountList { get; set; }
    public bool IsCancelOrder { get; set; }
    public string CancelReason { get; set; }
}

/// <summary>A lab analysis kept on a visit, with its count.</summary>
public class SelectedAnalysesWithCountLisDTO
{
    public int AnalysisId { get; set; }
    public byte AnalysisCount { get; set; }
}
