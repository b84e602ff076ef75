using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace BinomniModel.Tests
{
    // Each test runs the program's Main as a user would: answers on standard input, the workbook
    // written into a fresh folder. Expected values come from a separate binomial computation.
    public class ProgramTests
    {
        static string Run(params object[] answers)
        {
            string dir = Directory.CreateTempSubdirectory().FullName, old = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(dir);
            // Numbers are typed with the current culture's decimal separator, as the program reads them.
            Console.SetIn(new StringReader(string.Join("\n",
                answers.Select(a => Convert.ToString(a, CultureInfo.CurrentCulture)))));
            Console.SetOut(TextWriter.Null);
            try
            {
                Assembly.Load("BinomniModel").EntryPoint.Invoke(null, new object[] { new string[0] });
            }
            catch (TargetInvocationException e)
            {
                Assert.Empty(Directory.GetFiles(dir, "bm_*.xls"));
                throw e.InnerException;
            }
            finally
            {
                Directory.SetCurrentDirectory(old);
            }
            return dir;
        }

        static ISheet Sheet(string dir, string name)
        {
            using (var f = File.OpenRead(Directory.GetFiles(dir, "bm_*.xls").Single()))
                return new HSSFWorkbook(f).GetSheet(name);
        }

        static ICell Cell(ISheet sheet, int row, int col) => sheet.GetRow(row).GetCell(col);

        [Fact]
        public void CallWithThreeStepsIsPricedUnderACommaCulture()
        {
            CultureInfo old = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("sr-Latn-RS");
            try
            {
                string dir = Run("c", 100, 1, 0.05, 100, 0.2, 0, 3);
                ISheet param = Sheet(dir, "Parametri");
                Assert.Equal(Math.Exp(0.2 * Math.Sqrt(1.0 / 3)), Cell(param, 1, 1).NumericCellValue, 12);
                Assert.Equal(3, Cell(param, 6, 1).NumericCellValue);
                // The root's option value stands in column 0, one row below the root price (row 4).
                Assert.Equal(11.044, Cell(Sheet(dir, "Model"), 5, 0).NumericCellValue);
            }
            finally
            {
                CultureInfo.CurrentCulture = old;
            }
        }

        [Fact]
        public void PutWithDividendAndManyStepsSkipsTheMiddleSteps()
        {
            ISheet model = Sheet(Run("p", 100, 1, 0.05, 100, 0.2, 0.02, 25), "Model");
            Assert.Equal(6.404, Cell(model, 27, 0).NumericCellValue);
            // Steps 10 to 16 are left out: column 10 shows "..." and column 11 holds step 17.
            Assert.Equal("...", Cell(model, 26, 10).StringCellValue);
            Assert.Equal(Math.Round(100 * Math.Exp(0.2 * Math.Sqrt(1.0 / 25) * 17), 3),
                Cell(model, 26 - 17, 11).NumericCellValue);
        }

        [Fact]
        public void TreeOfTwelveStepsShowsEveryStep()
        {
            ISheet model = Sheet(Run("c", 100, 1, 0.05, 100, 0.2, 0, 12), "Model");
            Assert.Equal(10.286, Cell(model, 14, 0).NumericCellValue);
            double u = Math.Exp(0.2 * Math.Sqrt(1.0 / 12));
            // Step i's top price is 100*u^i on row 13-i, in column i.
            Assert.Equal(Math.Round(100 * Math.Pow(u, 10), 3), Cell(model, 3, 10).NumericCellValue);
            Assert.Equal(Math.Round(100 * Math.Pow(u, 12), 3), Cell(model, 1, 12).NumericCellValue);
            Assert.DoesNotContain(Enumerable.Range(0, 27).SelectMany(i => model.GetRow(i)),
                c => c.CellType == CellType.String);
        }

        [Fact]
        public void TypeOtherThanCallOrPutIsRefused()
        {
            var e = Assert.Throws<Exception>(() => Run("x"));
            Assert.Equal("Morate uneti c ili p, drugi karakteri nisu dozvoljeni!", e.Message);
        }
    }
}
