using System;

namespace Draviza.Piro.AppController.StatusEvents
{
    /// <summary>
    /// Data object of a status message; NotifierId tells which sender raised it.
    /// </summary>
    public interface IStatusNotification
    {
        Guid NotifierId { get; set; }
    }
}
