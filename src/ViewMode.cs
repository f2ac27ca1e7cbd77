/// <summary>
/// The screens of DiskUsageView: the drive charts while a scan runs, then the list of big folders.
/// </summary>
internal enum ViewMode {
    eDev,
    eMisc
}
