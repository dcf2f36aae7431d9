/*
 * Carries three judgment counts: an overall total and two per-court totals.
 */
namespace Talromex.Models;

public class DashboardStats
{
    public int TotalJudgments { get; set; }
    public int BombayHighCourtCount { get; set; }
    public int SupremeCourtCount { get; set; }
}
