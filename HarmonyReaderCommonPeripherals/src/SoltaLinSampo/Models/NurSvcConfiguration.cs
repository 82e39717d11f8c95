/*
 * Root of the service configuration; a new instance holds exactly one default reader.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace HarmonyReaderCommon.Peripherals.SoltaLinSampo.Models
{
    public class NurSvcConfiguration
    {
        public List<NurReader> Readers { get; set; } = new() {new NurReader()};
    }
}
