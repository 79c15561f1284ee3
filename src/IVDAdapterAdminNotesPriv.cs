namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    /// <summary>
    /// Marks the engine side of the adapter for the admin side.
    /// </summary>
    public interface IVDAdapterAdminNotesPriv
    {
    }
}
