// Stand-in for the MekmError library: the error-report server can't be had here,
// so each report is written as one line to standard error.
using System;

namespace MekmError
{
    public enum ApiErrorTypes { Fatal, Critical, Error }

    public enum SourceCompanyTypes { Unknown, Mekm }

    public static class MekmErrorApi
    {
        public static void ReportError(Exception ex, int count, ApiErrorTypes type, string source, SourceCompanyTypes company)
        {
            Console.Error.WriteLine("{0} {1} {2}: {3}", type, source, company, ex.Message);
        }
    }
}
