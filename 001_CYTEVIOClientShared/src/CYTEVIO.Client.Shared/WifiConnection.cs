/*
 * Finds the server over the local network and reports it to the UI subclass. StartSearch cancels
 * any running search and starts a new one on the thread pool, tracked in _search. With no
 * ConnectServerUrl, the search listens on UDP port 50001 for an announced URL. With a URL already
 * set, it checks that a TCP connection to that URL's host and port opens. A found URL is stored
 * and passed to ShowWifiConnectionFoundMessage before EnableWifiButton runs; errors other than
 * cancellation go to ShowMessage.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CYTEVIO.Client.Shared
{
    public abstract class WifiConnection
    {
        public const int AnnouncePort = 50001;

        private CancellationTokenSource _search;

        public string ConnectServerUrl { get; set; }

        public bool IsScanning => _search != null;

        protected abstract bool ShowMessage(string text);

        public abstract void ShowError(Exception exception);

        protected abstract void EnableWifiButton();

        public abstract void DisableWifiButton();

        public abstract void ShowWifiConnectionFoundMessage(string atUrl);

        public void StartSearch()
        {
            StopSearch();
            var search = _search = new CancellationTokenSource();
            Task.Run(() => Search(search));
        }

        public void StopSearch()
        {
            _search?.Cancel();
            _search = null;
        }

        public void Reset()
        {
            StopSearch();
            ConnectServerUrl = string.Empty;
        }

        private async Task Search(CancellationTokenSource search)
        {
            var token = search.Token;
            try
            {
                var url = ConnectServerUrl;
                if (string.IsNullOrEmpty(url))
                {
                    using (var udp = new UdpClient())
                    {
                        udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                        udp.Client.Bind(new IPEndPoint(IPAddress.Any, AnnouncePort));
                        // The url starts null or empty, so at least one datagram is read;
                        // datagrams whose trimmed UTF-8 text is not an absolute URI are skipped.
                        while (!Uri.TryCreate(url, UriKind.Absolute, out _))
                        {
                            var result = await udp.ReceiveAsync(token);
                            url = Encoding.UTF8.GetString(result.Buffer).Trim();
                        }
                    }
                }
                else
                {
                    var uri = new Uri(url);
                    using (var tcp = new TcpClient())
                    {
                        await tcp.ConnectAsync(uri.Host, uri.Port, token);
                    }
                }
                ConnectServerUrl = url;
                ShowWifiConnectionFoundMessage(url);
                EnableWifiButton();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exc)
            {
                ShowMessage(exc.Message);
            }
            finally
            {
                // Clears _search only if it still holds this search's source, so a search that
                // ends after StartSearch replaced it leaves the newer one in place and IsScanning
                // true.
                Interlocked.CompareExchange(ref _search, null, search);
            }
        }
    }
}
