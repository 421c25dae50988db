/*
 * Returns the stored model only when its SerialNo property equals the given serial number, and
 * null otherwise.
 */
using PellaRa.LineGene.Models;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Services {
    public static class ModelFile2DataExtension {
        public static T GetModel<T>(this ModelFile2Data<T> data, string serialNo) where T: class, ISerializable {
            if (data.Properties.Get("SerialNo") == serialNo) {
                return data.Model;
            }

            return null;
        }
    }
}
