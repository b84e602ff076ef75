/*
 * Prices a European call or put with a Cox–Ross–Rubinstein binomial tree built from console input,
 * and saves the inputs and the tree to a new .xls workbook through NPOI. Main reads the option
 * type and the parameters. It then derives the step length, the up and down factors and the
 * risk-neutral probability. It writes a "Parametri" sheet of name–value pairs and a "Model" sheet.
 * On the model sheet it first writes the forward price tree column by column, keeping the last
 * column in sn. It then turns that column into payoffs and rolls it back step by step, writing
 * each option value one row below the matching price. The thread culture is switched to en-US only
 * for the workbook phase and restored in finally.
 */
using System;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.Util;
using NPOI.HSSF.Util;
using System.Threading;
using System.Globalization;

namespace BinomniModel
{
    /// <summary>
    /// Holds only Main; all state lives in its locals.
    /// </summary>
    class Program
    {
/*//////////////////////////////////////////////////////////////////////*/
        /*        izracunavanje cene opcije iz binomnog drveta            */
        /*        So - pocetna cena akcije                                */
        /*        u - gore cena akcije                                    */
        /*        d - dole cena akcije                                    */
        /*        T - vreme do dospeca u godinama                         */
        /*        r - diskontna stopa                                     */
        /*        K - cena izvrsenja (strajk)                             */
        /*        pi - verovatnoca                                        */
        /*        n - broj koraka podele                                  */
        /*        c - call/put                                            */
        /*////////////////////////////////////////////////////////////////////*/
        static void Main(string[] args)
        {
            double So;  /*pocetna cena akcije*/
            double u;   /*gore*/
            double d;   /*dole*/
            double T;   /*vreme do dospeca u godinama*/
            double r;   /*diskonto stopa*/
            double K;   /*strajk*/
            // Risk-neutral probability of an up move, used in every backward step.
            double pi;   /*vv*/
            double q;    /*dividend yield rate*/
            double sigma;    /*volatilnost*/
	    double dt;
            int n;   /*broj koraka*/
            char c;
            // Holds one tree column at a time: first the terminal prices, then payoffs, then
            // option values of each earlier column.
            double[] sn;

            ICellStyle style1, style2, style3, style4;

            /*Ucitavanje parametara*/
            Console.Title = "Binomni model za evropski call i put. Autor: Petar Jovanovic";
            Console.WriteLine("\n******************************************************************\n" +
                              "Ovo je program za izracunavanje cena evropskih call i put opcija.\n" +
                              "Nakon svakog uspesnog izvrsavanja, kreirace se u istom direktorijum \n" +
                              "excel fajl, sa dva sheet-a. Na prvom sheet-u su parametri modela, \n" +
			      "a na drugom je redukovano binomno drvo (nedostaje srediscnjica, \n" +
			      "zbog prakticnih razloga). Sada unesite sve potrebne podatke, i imajte\n"+
			      "u vidu da je zarez decimalni separator!\n" +
                              "*******************************************************************\n");
            Console.WriteLine("Unesite c/p (c ako je call, p za put)");
            // char.Parse needs exactly one character, so empty or longer input throws here; only
            // lowercase c or p pass the check below.
            c = char.Parse(Console.ReadLine());
            if( !(c=='c'||c=='p') )
                throw new Exception("Morate uneti c ili p, drugi karakteri nisu dozvoljeni!");
            Console.WriteLine("Unesite So:");
            // Parsing runs under the user's current culture, before the en-US switch, so numbers
            // use the local decimal separator.
            So = double.Parse(Console.ReadLine());
            Console.WriteLine("Unesite T:");
            T = double.Parse(Console.ReadLine());
            Console.WriteLine("Unesite r:");
            r = double.Parse(Console.ReadLine());
            Console.WriteLine("Unesite K:");
            K = double.Parse(Console.ReadLine());
            Console.WriteLine("Unesite volatilnost za refer. interval (obicno godisnja)");
            sigma = double.Parse(Console.ReadLine());
            Console.WriteLine("Unesite dividend yield:");
            q = double.Parse(Console.ReadLine());
            Console.WriteLine("Unesite broj koraka:");
            // n is the step count plus one, which is both the number of time columns and the
            // number of nodes in the last column; 4 steps give n = 5.
            n = int.Parse(Console.ReadLine())+1;
	 
	    /*Definisanje parametara*/
            dt = T / (n-1);
            // With sigma 0.2, T 1 and 4 steps, dt = 0.25, u = exp(0.1) ≈ 1.10517 and d ≈ 0.90484;
            // d is always 1/u, so an up move followed by a down move returns to the same price.
            u = Math.Exp(sigma * Math.Sqrt(dt));
            d = Math.Exp(-sigma * Math.Sqrt(dt));
            // Includes the dividend yield q; with r 0.05, q 0 and the numbers above, pi ≈ (1.01258
            // − 0.90484) / 0.20033 ≈ 0.5378. It lies between 0 and 1 only when d < exp((r−q)dt) <
            // u.
            pi = ( Math.Exp((r-q)*dt) - d )/ (u - d);
            sn = new double[n];


	CultureInfo ci = Thread.CurrentThread.CurrentCulture;
        // The previous culture is kept in ci and put back in finally, whether the workbook phase
        // succeeds or fails.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

            FileStream file = null;

            try
            {
                // The name is bm_ plus a timestamp, so each run normally gets its own workbook in
                // the working directory; no content reaches the file until Write at the end.
                file = new FileStream("bm_" + DateTime.Now.ToString("ddMMyyyHHmmss") + ".xls",
                    FileMode.OpenOrCreate, FileAccess.ReadWrite);
                HSSFWorkbook hssfworkbook = new HSSFWorkbook();

                /* ovo je za formatiranje Excel-a od sada pa nadalje, 
                 * do formiranja novog sheeet-a *
                 ================================================================*/
                IFont font = hssfworkbook.CreateFont();
                // HSSF font height is in twentieths of a point, so 200 means 10 pt.
                font.FontHeight = 200;
                font.IsBold = true;

                // style1 is the style given to every forward-tree cell below.
                style1 = hssfworkbook.CreateCellStyle();
                style1.SetFont(font);
                style1.Alignment = HorizontalAlignment.Left;
                style1.VerticalAlignment = VerticalAlignment.Center;
                style1.WrapText = true;

                style3 = hssfworkbook.CreateCellStyle();
                style3.SetFont(font);
                style3.Alignment = HorizontalAlignment.Left;
                style3.VerticalAlignment = VerticalAlignment.Center;
                style3.WrapText = true;
                style3.Rotation = 90;

                style2 = hssfworkbook.CreateCellStyle();
                style2.SetFont(font);
                style2.FillBackgroundColor = NPOI.HSSF.Util.HSSFColor.Grey25Percent.Index;
                style2.FillForegroundColor = NPOI.HSSF.Util.HSSFColor.Black.Index;
                style2.FillPattern = FillPattern.FineDots;
                style2.FillBackgroundColor = NPOI.HSSF.Util.HSSFColor.Grey25Percent.Index;
                style2.Alignment = HorizontalAlignment.Left;
                style2.VerticalAlignment = VerticalAlignment.Center;
                style2.WrapText = true;

                IFont font2 = hssfworkbook.CreateFont();
                font2.FontHeight = 200;
                font2.Color = NPOI.HSSF.Util.HSSFColor.Red.Index;
                style4 = hssfworkbook.CreateCellStyle();
                style4.SetFont(font2);
                style4.Alignment = HorizontalAlignment.Left;
                style4.VerticalAlignment = VerticalAlignment.Center;

                /*prvi sheet u excelu i upisivanje parametara*/
                ISheet sheet1 = hssfworkbook.CreateSheet("Parametri");
                // Each row holds a name in column A and its value in column B.
                IRow dataRow1 = sheet1.CreateRow(0);
                ICell cell = dataRow1.CreateCell(0);
                cell.SetCellValue("So");
                cell = dataRow1.CreateCell(1);
                cell.SetCellValue(So);

                dataRow1 = sheet1.CreateRow(1);
                cell = dataRow1.CreateCell(0);
                cell.SetCellValue("u");
                cell = dataRow1.CreateCell(1);
                cell.SetCellValue(u);

                dataRow1 = sheet1.CreateRow(2);
                cell = dataRow1.CreateCell(0);
                cell.SetCellValue("d");
                cell = dataRow1.CreateCell(1);
                cell.SetCellValue(d);

                dataRow1 = sheet1.CreateRow(3);
                cell = dataRow1.CreateCell(0);
                cell.SetCellValue("T");
                cell = dataRow1.CreateCell(1);
                cell.SetCellValue(T);

                dataRow1 = sheet1.CreateRow(4);
                cell = dataRow1.CreateCell(0);
                cell.SetCellValue("r");
                cell = dataRow1.CreateCell(1);
                cell.SetCellValue(r);

                dataRow1 = sheet1.CreateRow(5);
                cell = dataRow1.CreateCell(0);
                cell.SetCellValue("K");
                cell = dataRow1.CreateCell(1);
                cell.SetCellValue(K);

                dataRow1 = sheet1.CreateRow(6);
                cell = dataRow1.CreateCell(0);
                cell.SetCellValue("n");
                cell = dataRow1.CreateCell(1);
                // n − 1 is stored so the sheet shows the step count the user typed.
                cell.SetCellValue(n-1);

                dataRow1 = sheet1.CreateRow(7);
                cell = dataRow1.CreateCell(0);
                cell.SetCellValue("pi");
                cell = dataRow1.CreateCell(1);
                cell.SetCellValue(pi);

                dataRow1 = sheet1.CreateRow(8);
                cell = dataRow1.CreateCell(0);
                cell.SetCellValue("q");
                cell = dataRow1.CreateCell(1);
                cell.SetCellValue(q);

                dataRow1 = sheet1.CreateRow(9);
                cell = dataRow1.CreateCell(0);
                cell.SetCellValue("dt");
                cell = dataRow1.CreateCell(1);
                cell.SetCellValue(dt);


                /*drugi sheet*/
                ISheet sheet2 = hssfworkbook.CreateSheet("Model");
                // Rows 0 to 2n are created up front because column i uses rows n−i to n+i and the
                // backward pass writes one row lower, reaching row 2n; later code only fetches
                // rows with GetRow.
                IRow row;
                /*pravljenje 2n+1 redova*/
                for (int i = 0; i < 2 * n + 1; i++)
                    sheet2.CreateRow(i);

		/*generisanje formata*/
                int colInd = 0;
                // Column i has i+1 nodes two rows apart, centred on row n. Node j is the price
                // after i−j up moves and j down moves, so j = 0 is the top and highest price.
                // Columns with 10 ≤ i ≤ n−10 are left out of the sheet, except column 10, which
                // gets "..." markers. With n below 20, every column is written.
                for (int row_init = n, i = 0; i < n; i++)
                {
                    for (int j = 0, ind = row_init - i; ind <= row_init + i; j++, ind += 2)
                    {
                        if (!(i >= 10 && i <= n-10))
                        {
                            row = sheet2.GetRow(ind);
                            cell = row.CreateCell(colInd);
                            cell.CellStyle = style1; //za lep prikaz
                            // The cell shows the price rounded to three places, while the
                            // unrounded price is what goes into sn.
                            double cena = So * Math.Pow(u, (i-j)) * Math.Pow(d, j);
                            cell.SetCellValue(Math.Round(cena,3));
                            // colInd advances only after the bottom node of a written column, so
                            // skipped columns take up no sheet column.
                            if (ind == row_init + i)
			    	colInd++;
                            // The last column, i = n−1, never falls in the skipped range, so sn
                            // always receives all n terminal prices.
                            if (i == n-1)    //cuvam poslednju kolonu radi rekurentne formule
                                sn[j] = cena;
                        }
                        else if (i == 10) //generisanje ispustene kolone binomnog drveta
                        {
                            row = sheet2.GetRow(ind);
                            cell = row.CreateCell(colInd);
                            cell.CellStyle = style1; //za lep prikaz
                            cell.SetCellValue("...");
                            if (ind == row_init + i)
			    	colInd++;
                        }
                    }
                }

                /*povratak unazad*/
                double[] newSn = new double[n];
                double[] Sinit =new double[n-1];
                /*poredjenje sa strajkom, sn je poslednja kolona drveta*/
                for (int i = 0; i < n; i++)
                {
                    // With K 100 and terminal prices 122.14 and 81.87, a call gives 22.14 and 0,
                    // and a put gives 0 and 18.13.
                    if (c == 'c')   //computing payoff for a call
                        newSn[i] = Math.Max(sn[i] - K, 0.0);
                    else
                        newSn[i] = Math.Max(K - sn[i], 0.0);
                }
                sn = newSn;

                // After the forward pass, colInd is one past the last written column; stepping
                // back by one lets the backward pass reuse the same columns in reverse.
                colInd--;
                // At step i, sn holds the i+1 option values of column i. Sinit, of length i, gets
                // exp(−r·dt) times pi·sn[j] + (1−pi)·sn[j+1] for each adjacent pair, which is
                // column i−1. At i = 0, Sinit is empty, and sn[0], written at row n+1 of column 0,
                // is the option price.
                for (int i = n - 1; i >= 0; i--)
                {
                    Sinit = new double[i];
                    // Rows start at n−i+1, one below the forward prices of column i, so each
                    // option value sits directly under the stock price of the same node.
                    for (int j = 0, ind = n - i + 1; ind <= n + i + 1; j++, ind += 2)
                    {
                        /*rekurentna formula*/
                        if (j < i)
                            Sinit[j] = Math.Exp(-r * dt) * (pi * sn[j] + (1.0 - pi) * sn[j + 1]);

                        /*povratak sa pauzama na delovima koje ispisujem*/
                        if (!(i >= 10 && i <= n - 10))
                        {
                            // The same skip rule as the forward pass keeps each option value in
                            // the column its price used.
                            row = sheet2.GetRow(ind);
                            cell = row.CreateCell(colInd);
                            cell.SetCellValue(Math.Round(sn[j],3));  //ovde stizu poslednje cene po lenjing metodi
                            if (ind == n + i + 1)
                                colInd--;
                        }
                        else if (i == 10)    //ispustanje kolone
                        {
                            row = sheet2.GetRow(ind);
                            cell = row.CreateCell(colInd);
                            cell.SetCellValue("...");
                            if (ind == n + i + 1)
			    	 colInd--;
                        }
                    }
                    // sn shrinks by one element per step as the tree is rolled back toward the
                    // root.
                    sn = Sinit;
                }

                /*konacno cuvanje*/
                hssfworkbook.Write(file);
            }
            catch (Exception e)
            {
                // Any failure from file creation, the sheet writing or Write is rethrown as a
                // plain Exception carrying only the original message.
                throw new Exception(e.Message);
            }
            finally
            {
                // file is still null if creating the FileStream failed, and the culture is
                // restored even in that case.
                if (file != null)
                    file.Close();
		Thread.CurrentThread.CurrentCulture = ci;
            }



        }
    }
}
