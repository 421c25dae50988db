using System;
using System.Collections.Generic;

namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// 云服务助手
    /// </summary>
    public static class ServiceHelper
    {
        /// <summary>
        /// Holds one instance per service interface type; all access to add goes through the lock
        /// in GetService.
        /// </summary>
        private static Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public static IExperimentTemplateService GetExperimentTemplateService()
        {
            return GetService<IExperimentTemplateService>(
                () => new Impl.ExperimentTemplateService());
        }
        
        /// <summary>
        /// Unlike the other getters this is not cached: every call returns a new analysis service.
        /// </summary>
        public static IAnalysisService GetAnalysisService()
        {
            return new Impl.DefaultAnalysisService();
        }

        /// <summary>
        /// 获取仪器校准文档配置服务
        /// </summary>
        /// <returns></returns>
        public static IInstrumentCalibrationConfigService GetInstrumentCalibrationConfigService()
        {
            return GetService<IInstrumentCalibrationConfigService>(
                ()=>new Impl.InstrumentCalibrationConfigService());
        }

        /// <summary>
        /// 获取指定类型的服务对象，该类型必须有空构造方法
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="createServiceFunc"></param>
        /// <returns></returns>
        private static T GetService<T>(Func<T> createServiceFunc)
        {
            var type = typeof(T);
            // The check, the add and the read run under one lock so the factory runs only once
            // per type and no read meets another thread's add.
            lock (_services)
            {
                if (!_services.ContainsKey(type))
                {
                    _services.Add(type, createServiceFunc());
                }

                return (T)_services[type];
            }
        }
    }
}
