namespace GARDENOR.LIS.AntiCorruption.DTOs;

/// <summary>A visit's result time log, for the external system.</summary>
public class ResultVisitTimeLogDTO
{
    public long Id { get; set; }
    public string DelayTime { get; set; }
    public DateTime? ExpectedReadinessDate { get; set; }
    public List<ResultTimeDetailsDTO> ResultTimeDetailsLog { get; set; }
}

/// <summary>One line of a visit's result time log.</summary>
public class ResultTimeDetailsDTO
{
    public long DetailsId { get; set; }
    public string Name { get; set; }
    public string DelayStatus { get; set; }
    public DateTime? ExpectedReadinessDate { get; set; }
    public string DelayTime { get; set; }
    public int DelayedMinutes { get; set; }
    public int RequiredMinutes { get; set; }
}
