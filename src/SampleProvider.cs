/*
 * Gives static access to one ISampleProviderService, creating the mock implementation on first
 * read unless another provider has been assigned, and forwards sample lookups to it.
 */
using System.Collections.Generic;

namespace PellaRa.LineGene.Services
{

    /// <summary>
    /// 对外提供样本对象的外部实现类，解决调用组件包依赖的问题
    /// </summary>
    public static class SampleProvider
    {
        // 缓存提供者对象
        private static ISampleProviderService _provider;

        /// <summary>
        /// 样本对象接口
        /// 自动返回计算机中的MockSampleProviderService
        /// </summary>
        public static ISampleProviderService Provider
        {
            get
            {
                // Checked on every read, so a mock is built only while no provider is set.
                if (_provider == null)
                {
                    _provider = new Impl.MockSampleProviderService();
                }
                return _provider;
            }

            // Assigning null makes the next read create a fresh mock provider.
            set
            {
                _provider = value;
            }
        }

        /// <summary>
        /// 用于获得一个样本对象
        /// </summary>
        /// <param name="sampleId"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetSample(string sampleId) { return Provider.GetSample(sampleId); }
    }
}
