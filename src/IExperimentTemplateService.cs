using System;
using System.Collections.Generic;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// Templates are stored by category and name; Open takes the same pair that Save was given.
    /// </summary>
    public interface IExperimentTemplateService
    {
        /// <summary>
        /// 获取所有分类
        /// </summary>
        /// <returns></returns>
        String[] GetTemplateCategries();

        /// <summary>
        /// 获取所有模版
        /// </summary>
        /// <returns></returns>
        IList<KeyValuePair<string, string>> GetAllTemplates();

        /// <summary>
        /// Overload that filters templates by plate well count and returns them as recent-open
        /// items instead of key/value pairs.
        /// </summary>
        IEnumerable<RecentOpenExperItem> GetAllTemplates(int wellCount);

        /// <summary>
        /// 保存(同时保存样本及测定、检测标准、扩增程序)
        /// </summary>
        /// <param name="category"></param>
        /// <param name="name"></param>
        void Save(String category, String name, Experiment exper, ExperTemplateContents templateContents, Boolean forAndroid);

        /// <summary>
        /// 打开(同时打开样本及测定、检测标准、扩增程序)
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        Experiment Open(string category, String name);
    }
}
