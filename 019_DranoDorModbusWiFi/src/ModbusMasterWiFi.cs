/*
 * Carries Modbus over a TCP socket to a device at a fixed IPv4 address and port, giving the base
 * master class its Connect, Disconnect, Send and ReceiveByte transport. Connect opens the client
 * and stream and sets the inherited connected flag. Send writes the inherited send buffer,
 * reopening the socket first when the client is not connected. ReceiveByte polls the stream
 * without waiting. Send may replace the shared client and stream fields.
 */
using System;
using System.Net;
using System.Net.Sockets;
using ElbeVex.ModbusConnection;

namespace DranoDor.ModbusWiFi
{
	/// <summary>
	/// Modbus TCP Master Device
	/// </summary>
	public sealed class ModbusMasterWiFi : DranoDor.ModbusBase.ModbusMaster
	{
		#region Private Fields

		
		///Логгер
		private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

		#endregion Private Fields

		
		#region NetworkStream
		private NetworkStream _netStream;
		#endregion

		#region TcpClien
		private TcpClient _tcpClient;
		#endregion

		#region Public Properties
		public IPAddress IPv4Address { get; set; }

		public int Port { get; set; }

		#endregion Public Properties

		#region Constructors

		public ModbusMasterWiFi(string ipAddres, int port, bool isEncrypted)
		{
			// IPAddress.Parse throws on null or malformed text, so a bad address fails at
			// construction.
			IPv4Address = IPAddress.Parse(ipAddres);

			Port = port;

			connection_type = ConnectionType.TCP_IP;
			
			encrypted = isEncrypted;
		}

		#endregion Constructors

		#region Public Methods

		public override void Connect()
		{
			_tcpClient = new TcpClient();
			// The 100 ms timeout only affects blocking reads; ReceiveByte reads only when data is
			// already buffered.
			_tcpClient.ReceiveTimeout = 100;
			try 
			{
				_tcpClient.Connect(IPv4Address, Port);
				_netStream = _tcpClient.GetStream();
				connected = true;
			}
			catch (Exception e)
			{
			    logger.Debug(e, "Exception when connection to WiFi Device"+IPv4Address.ToString()+":"+Port.ToString());
				// Closes the half-open client before rethrowing, so the caller sees the original
				// exception.
				_tcpClient.Close();

				connected = false;
				throw;
			}
		}

		public override void Disconnect()
		{
			// Null-conditional calls let Disconnect run even if Connect was never called.
			_netStream?.Close();
			_tcpClient?.Close();

			connected = false;
		}

		#endregion Public Methods

		#region Protected Methods

		protected override int ReceiveByte()
		{
			try
			{
				// Returns -1 when no byte is buffered instead of blocking.
				if (_netStream.DataAvailable)
					return _netStream.ReadByte();
				else
					return -1;
			}
			catch (Exception) 
			{ 
				throw; 
			}
		}

		protected override void Send()
		{
			try
			{
				if (_tcpClient == null)
				{
					_tcpClient = new TcpClient();
				}
				if (_tcpClient.Connected) 
				{
					if (_netStream.CanWrite)
						_netStream.Write(GetSendBuffer, 0, GetSendBuffer.Length); 
				}
				else
				{
					// Reconnect path: replaces the client and stream as Connect does, then sends;
					// a failure here propagates without resetting connected.
					_tcpClient.Close();
					_tcpClient = new TcpClient();
					_tcpClient.ReceiveTimeout = 100;
					_tcpClient.Connect(IPv4Address, Port);
					_netStream = _tcpClient.GetStream();
					connected = true;
					_netStream.Write(GetSendBuffer, 0, GetSendBuffer.Length);
				}
				
			}
			catch (Exception)
			{ 
				throw;
			}
		}

		#endregion Protected Methods
	}
}
