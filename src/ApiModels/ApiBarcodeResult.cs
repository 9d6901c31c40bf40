/*
 * Result holder pairing a Type string with two lists that stay null until assigned.
 */
using System;
using System.Collections.Generic;

namespace JalmeRio.ApiModels
{
    public class ApiBarcodeResult
    {
        public string Type { get; set; }
        public List<ApiLogbooksResult> Logboeken { get; set; }
        public List<ApiMapResult> Tekeningen { get; set; }
    }
}
