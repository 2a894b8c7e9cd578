namespace ReminderSystem.Reminders.ReminderDataObjects
{
    /// <summary>
    /// What a recycle bin or USB reminder was opened for: the size found and, for a USB drive,
    /// its name and device id.
    /// </summary>
    public class TrashData
    {
        public long Size { get; set; }

        public string Name { get; set; }

        public string PnpId { get; set; }
    }
}
