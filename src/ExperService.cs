/*
 * Exposes the stored experiment-metadata operations as thin wrappers over ExperimentDataAccessor.
 * Each method creates its own accessor and returns the accessor's result unchanged, so the service
 * holds no state between calls and any checking happens in the accessor. ExperManagementHelper
 * builds the ExperFileInfo objects these methods take, and it calls GetExperFileInfoByID when
 * refreshing an existing record.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Services.DataQuery;

namespace PellaRa.LineGene.Services
{
    public class ExperService
    {
        /// <summary>
        ///  根据用户条件查询试验，返回试验对应的信息列表
        /// </summary>
        /// <param name="upperExperQueryCond"></param>
        /// <returns></returns>
        public IEnumerable<ExperFileInfo> GetAllExperData(UpperExperQueryCond upperExperQueryCond)
        {
            ExperimentDataAccessor experimentDataAccessor = new ExperimentDataAccessor();
            // The 96 is a constant sent with every query; callers of this method cannot change it.
            return experimentDataAccessor.Query(upperExperQueryCond, 96);
        }

        /// <summary>
        /// 根据用户指定的ID将数据进行删除
        /// 包括数据库中数据和磁盘中的文件
        /// </summary>
        /// <param name="ExperID"></param>
        /// <returns></returns>
        public int DeleteExperData(int ExperID, bool realDelete)
        {
            ExperimentDataAccessor experimentDataAccessor = new ExperimentDataAccessor();
            // False routes to DeleteByID and true to RealDeleteByID; the int returned is whatever
            // the chosen accessor call returns.
            if (!realDelete)
            {
                return experimentDataAccessor.DeleteByID(ExperID);
            }
            else
            {
                return experimentDataAccessor.RealDeleteByID(ExperID);
            }
        }

        /// <summary>
        /// 根据用户指定的ID将删除的数据进行恢复
        /// </summary>
        /// <param name="experId"></param>
        /// <returns></returns>
        public int RecoverExperData(int experId)
        {
            ExperimentDataAccessor experimentDataAccessor = new ExperimentDataAccessor();
            return experimentDataAccessor.RecoverByID(experId);
        }

        /// <summary>
        /// 根据用户指定的ID将数据进行彻底删除
        /// 包括数据库中数据和磁盘中的文件
        /// </summary>
        /// <param name="experIds"></param>
        /// <returns></returns>
        public int ClearExperData(List<int> experIds)
        {
            ExperimentDataAccessor experimentDataAccessor = new ExperimentDataAccessor();
            // The whole ID list goes to the accessor in one call, with no filtering or empty check
            // here.
            return experimentDataAccessor.Clear(experIds);
        }

        /// <summary>
        /// 修改实验
        /// </summary>
        /// <param name="ExperFileInfo"></param>
        /// <returns></returns>
        public int UpdateExperData(ExperFileInfo ExperFileInfo)
        {
            ExperimentDataAccessor experimentDataAccessor = new ExperimentDataAccessor();
            // updateExperDataByPath below takes the same argument type but goes through a
            // different accessor method, updateExperByPath.
            return experimentDataAccessor.UpdateExperInfo(ExperFileInfo);
        }

        public int updateExperDataByPath(ExperFileInfo ExperFileInfo)
        {
            ExperimentDataAccessor experimentDataAccessor = new ExperimentDataAccessor();
            return experimentDataAccessor.updateExperByPath(ExperFileInfo);
        }



        /// <summary>
        /// 保存试验记录
        /// </summary>
        /// <param name="ExperFileInfo"></param>
        /// <returns></returns>
        public int InsertExperData(ExperFileInfo ExperFileInfo)
        {
            ExperimentDataAccessor experimentDataAccessor = new ExperimentDataAccessor();
            // Pairs with GetExperFileInfoByCreateTime: SetExperFileInfo stamps CreateTime on new
            // records, and that same DateTime is the key for reading the inserted row back.
            return experimentDataAccessor.InsertExpFileInfo(ExperFileInfo);
        }

        /// <summary>
        /// 根据createTime查询实验
        /// 主要用于保存新建的实验后，通过查询获取实验id
        /// </summary>
        /// <param name="createTime"></param>
        /// <returns></returns>
        public ExperFileInfo GetExperFileInfoByCreateTime(DateTime createTime)
        {
            ExperimentDataAccessor experimentDataAccessor = new ExperimentDataAccessor();
            return experimentDataAccessor.GetExperFileInfoByCreateTime(createTime);
        }

        /// <summary>
        /// 根据文件路径查询试验元数据
        /// </summary>
        /// <param name="experFullPath"></param>
        /// <returns></returns>
        public ExperFileInfo findExperInfoByPath(string experFullPath)
        {
            ExperimentDataAccessor experimentDataAccessor = new ExperimentDataAccessor();
            return experimentDataAccessor.findExperInfoByPath(experFullPath);
        }

        /// <summary>
        /// 根据ID查询实验
        /// </summary>
        /// <param name="experID"></param>
        /// <returns></returns>
        public ExperFileInfo GetExperFileInfoByID(int experID)
        {
            ExperimentDataAccessor experimentDataAccessor = new ExperimentDataAccessor();
            // SetExperFileInfo reaches this method with int.Parse of the experiment's ExperID when
            // it updates an existing record.
            return experimentDataAccessor.GetExperFileInfoByID(experID);
        }
    }
}
