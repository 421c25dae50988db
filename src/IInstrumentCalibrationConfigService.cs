/*
 * Lists the known instrument serial numbers, then, for one serial number, yields key/value string
 * pairs describing its calibration configurations.
 */
using System;
using System.Collections.Generic;
using PellaRa.LineGene.Services.Configs;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// 仪器校正参数的参考值加载接口。
    /// 当前在仪器文件夹下生成的校正文件就是默认文件，不在这里配置。
    /// </summary>
    public interface IInstrumentCalibrationConfigService
    {
        String[] GetSerialNos();

        IEnumerable<KeyValuePair<string, string>> GetConfigInfos(string serialNo);
    }
}
