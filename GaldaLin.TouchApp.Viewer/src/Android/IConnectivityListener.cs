namespace GaldaLin.TouchApp.Viewer.Android
{
    /// <summary>
    /// Told by <see cref="ConnectivityReceiver"/> when the network comes or goes.
    /// </summary>
    public interface IConnectivityListener
    {
        void ConnectivityChanged(bool isAvailable);
    }
}
