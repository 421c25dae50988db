/*
 * Thin service over TemplateDataAccessor. Each method creates a new accessor and passes its call
 * through unchanged, so results, return codes and exceptions are those of the accessor. No state
 * is kept between calls.
 */
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Services.DataQuery;
using System.Collections.Generic;

namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// 模板的服务类
    /// </summary>
    public class TemplateService
    {

        /// <summary>
        /// 更新具体模板数据
        /// </summary>
        /// <param name="templateInfo">要更新的模板的数据类</param>
        /// <returns>0：成功，-1：失败</returns>
        public int UpdateTemplateData(TemplateInfo templateInfo)
        {
            TemplateDataAccessor tda = new TemplateDataAccessor();
            return tda.UpdateTemplateInfo(templateInfo);
        }

        /// <summary>
        /// 寻找指定模板
        /// </summary>
        /// <param name="templateInfo"></param>
        /// <returns></returns>
        public TemplateInfo FindTemplate(TemplateInfo templateInfo)
        {
            TemplateDataAccessor tda = new TemplateDataAccessor();
            return tda.FindTemplate(templateInfo);
        }

        /// <summary>
        /// 保存模板数据到数据库
        /// </summary>
        /// <param name="templateInfo">保存的模板的数据类</param>
        /// <returns>0：成功，-1：失败</returns>
        public int SaveTemplateData(TemplateInfo templateInfo)
        {
            TemplateDataAccessor tda = new TemplateDataAccessor();
            // Saving always inserts through InsertTemplateInfo; changing an existing template goes
            // through UpdateTemplateData instead.
            return tda.InsertTemplateInfo(templateInfo);
        }

        /// <summary>
        /// 后去所有的模板数据
        /// </summary>
        /// <returns>有模板的数据的集合，IEnumerable集合类型</returns>
        public IEnumerable<TemplateInfo> GetTemplateDatas()
        {
            TemplateDataAccessor tda = new TemplateDataAccessor();
            // Every call passes the fixed argument 96 to GetTemplates, so callers cannot choose
            // another value here.
            return tda.GetTemplates(96);
        }

        /// <summary>
        /// 获取指定的模板的数据
        /// </summary>
        /// <param name="templateID">模板的ID</param>
        /// <returns>制定的模板ID的数据类</returns>
        public TemplateInfo GetTemplateData(int templateID)
        {
            TemplateDataAccessor tda = new TemplateDataAccessor();
            // Fetches a single template by ID, unlike FindTemplate, which hands a whole
            // TemplateInfo to the accessor.
            return tda.GetTemplate(templateID);
        }

        /// <summary>
        /// 布根据模板ID删除模板
        /// </summary>
        /// <param name="templateID">要删除的模板的ID</param>
        /// <returns>0：成功，-1：失败</returns>
        public int DeleteTemplateData(int templateID)
        {
            TemplateDataAccessor tda = new TemplateDataAccessor();
            // Deletion is by ID alone, and the failure code comes straight from the accessor.
            return tda.DeleteByID(templateID);
        }
    }
}
