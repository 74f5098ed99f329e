using System;
using System.Collections.Generic;
using DranoDor.ModbusBase;

namespace DranoDor.Modbus.Worker.Ftp
{
    /// <summary>
    /// FtpCloseData Response Delegate
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="id">worker item id</param>
    /// <param name="error">item execution error</param>
    public delegate void FtpCloseDataResponse(ModbusMasterWorker sender, Guid id, Errors error);

    /// <summary>
    /// FtpDeleteData Response Delegate
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="id">worker item id</param>
    /// <param name="error">item execution error</param>
    public delegate void FtpDeleteDataResponse(ModbusMasterWorker sender, Guid id, Errors error);

    /// <summary>
    /// FtpOpenData Response Delegate
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="id">worker item id</param>
    /// <param name="error">item execution error</param>
    /// <param name="response">item response</param>
    public delegate void FtpOpenDataResponse(ModbusMasterWorker sender, Guid id, Errors error, byte response);

    /// <summary>
    /// FtpReadData Response Delegate
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="id">worker item id</param>
    /// <param name="error">item execution error</param>
    /// <param name="response">item response</param>
    public delegate void FtpReadDataResponse(ModbusMasterWorker sender, Guid id, Errors error, List<byte> response);

    /// <summary>
    /// FtpReadFileNamesFirstCall Response Delegate
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="id">worker item id</param>
    /// <param name="error">item execution error</param>
    /// <param name="response">item response</param>
    public delegate void FtpReadFileNamesFirstCallResponse(ModbusMasterWorker sender, Guid id, Errors error, string response);

    /// <summary>
    /// FtpReadFileNamesRepeatedCall Response Delegate
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="id">worker item id</param>
    /// <param name="error">item execution error</param>
    /// <param name="response">item response</param>
    public delegate void FtpReadFileNamesRepeatedCallResponse(ModbusMasterWorker sender, Guid id, Errors error, string response);

    /// <summary>
    /// FtpReadFileSize Response Delegate
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="id">worker item id</param>
    /// <param name="error">item execution error</param>
    /// <param name="response">item response</param>
    public delegate void FtpReadFileSizeResponse(ModbusMasterWorker sender, Guid id, Errors error, string response);

    /// <summary>
    /// FtpReadLastModifiedTime Response Delegate
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="id">worker item id</param>
    /// <param name="error">item execution error</param>
    /// <param name="response">item response</param>
    public delegate void FtpReadLastModifiedTimeResponse(ModbusMasterWorker sender, Guid id, Errors error, string response);

    /// <summary>
    /// FtpRenameData Response Delegate
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="id">worker item id</param>
    /// <param name="error">item execution error</param>
    public delegate void FtpRenameDataResponse(ModbusMasterWorker sender, Guid id, Errors error);

    /// <summary>
    /// FtpStartData Response Delegate
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="id">worker item id</param>
    /// <param name="error">item execution error</param>
    public delegate void FtpStartDataResponse(ModbusMasterWorker sender, Guid id, Errors error);

    /// <summary>
    /// FtpWriteData Response Delegate
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="id">worker item id</param>
    /// <param name="error">item execution error</param>
    public delegate void FtpWriteDataResponse(ModbusMasterWorker sender, Guid id, Errors error);
}
