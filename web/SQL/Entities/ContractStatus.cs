/*
 * Lookup row pairing a contract status enum value with its name.
 */
using LANBERO.Subscriptions.Plans.Enums;

namespace LANBERO.Subscriptions.Plans.SQL.Entities;
public  class ContractStatus
{
    public ContractStatusId ContractStatusId { get; set; }
    public string Name { get; set; }
}
