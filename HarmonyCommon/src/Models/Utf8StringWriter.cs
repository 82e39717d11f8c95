/*
 * StringWriter whose Encoding property reports UTF-8 instead of UTF-16.
 */
using System.Text;

namespace HarmonyCommon.Models;

public class Utf8StringWriter : StringWriter
{
    public override Encoding Encoding => Encoding.UTF8;
}
