/// <summary>
/// Lists four task kinds; PayMoney is zero, so unassigned fields default to it.
/// </summary>
public enum NPCTaskType
{
    PayMoney,
    VisitGym,
    SubmitItem,
    KillEnemies
}
