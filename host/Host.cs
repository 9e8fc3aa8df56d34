// The start: plays Grasshopper's part for the plug-in. It loads the plug-in assembly and lists its GH_AssemblyInfo and
// components (--list), or opens a definition (plain text, see README): creates the components it names, sets their
// inputs, solves them in order and prints every output and runtime message; `click x,y` and `render file.png` go to
// the component's attributes, `again Name` gives an earlier component new inputs. GrasshopperHost.Run does the same
// for tests and returns the printed text.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Host
{
    public static class Program
    {
        /// <summary>
        /// Exit codes are 2 when neither --list nor a definition is given, 1 when the plug-in file
        /// is missing, and otherwise 0. Errors on single definition lines are printed in the output
        /// and do not change the code.
        /// </summary>
        public static int Main(string[] args)
        {
            bool list = args.Contains("--list");
            // The plug-in is the first argument ending in .dll or .gha, in any letter case. The
            // definition is the first other argument, so with --list any definition is ignored.
            string plugin = args.FirstOrDefault(a => a.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || a.EndsWith(".gha", StringComparison.OrdinalIgnoreCase));
            string definition = args.FirstOrDefault(a => a != plugin && a != "--list");
            if (!list && definition == null)
            {
                Console.Error.WriteLine("usage: mono Host.exe [plugin.dll] (--list | definition.txt)");
                return 2;
            }
            plugin = plugin ?? GrasshopperHost.DefaultPlugin();
            if (!File.Exists(plugin))
            {
                Console.Error.WriteLine("no plug-in at " + plugin + " (build UrbanFabricSynthesis first)");
                return 1;
            }
            var asm = GrasshopperHost.Load(plugin);
            // The definition's full path becomes the document's FilePath, so render targets land
            // beside the definition.
            Console.Write(list ? GrasshopperHost.List(asm) : GrasshopperHost.Run(asm, File.ReadAllText(definition), Path.GetFullPath(definition)));
            return 0;
        }
    }

    public static class GrasshopperHost
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // ../UrbanFabricSynthesis/bin/Debug/UrbanFabricSynthesis.dll from the host project's folder.
        public static string DefaultPlugin()
        {
            // Climbs from the executable's folder toward the root and takes the first folder
            // holding Host.csproj. When none is found the bare file name is returned, which
            // File.Exists then checks against the current directory.
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "Host.csproj")))
                    return Path.GetFullPath(Path.Combine(dir.FullName, "../UrbanFabricSynthesis/bin/Debug/UrbanFabricSynthesis.dll"));
            return "UrbanFabricSynthesis.dll";
        }

        // Loads the plug-in; the assemblies it needs come from its own folder.
        public static Assembly Load(string path)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            // Any assembly the runtime cannot find is looked for as its simple name plus .dll in
            // the plug-in's folder. Returning null leaves the load to fail as it would without the
            // handler.
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                string file = Path.Combine(dir, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
            return Assembly.LoadFrom(path);
        }

        static IEnumerable<Type> Creatable<T>(Assembly asm)
        {
            Type[] types;
            // If some types cannot load, the ones that did are still used, so --list and
            // definitions still work when a dependency is missing.
            try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            // Only concrete types with a public parameterless constructor qualify, because each
            // creation goes through Activator.CreateInstance.
            return types.Where(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null);
        }
        /// <summary>
        /// Constructor failures raised through reflection arrive wrapped, so one level is unwrapped
        /// to show the component's own message.
        /// </summary>
        static string Message(Exception e) => (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e).Message;

        /// <summary>
        /// Assembly info types are written first, then each component with its inputs and outputs.
        /// A type that throws on creation gets a one-line message and the listing goes on.
        /// </summary>
        public static string List(Assembly asm)
        {
            var w = new StringWriter();
            foreach (var t in Creatable<GH_AssemblyInfo>(asm))
            {
                try
                {
                    var i = (GH_AssemblyInfo)Activator.CreateInstance(t);
                    w.WriteLine($"Assembly {i.Name} {i.Version} by {i.AuthorName} ({i.AuthorContact}), id {i.Id}: {i.Description}");
                }
                catch (Exception e) { w.WriteLine($"Assembly {t.Name}: {Message(e)}"); }
            }
            foreach (var t in Creatable<GH_Component>(asm))
            {
                GH_Component c;
                try { c = (GH_Component)Activator.CreateInstance(t); }
                catch (Exception e) { w.WriteLine($"Component {t.Name}: cannot create: {Message(e)}"); continue; }
                w.WriteLine($"Component {t.Name}: {c.Name} ({c.NickName}) in {c.Category} > {c.SubCategory}");
                foreach (var p in c.Params.Input) w.WriteLine($"  in  {p.Name} ({p.NickName}): {p.TypeName} {p.Access}{(p.Optional ? " optional" : "")}");
                foreach (var p in c.Params.Output) w.WriteLine($"  out {p.Name} ({p.NickName}): {p.TypeName} {p.Access}");
            }
            return w.ToString();
        }

        // Runs a definition; filePath becomes the document's FilePath (null: none, files go to the current folder).
        public static string Run(Assembly asm, string definition, string filePath = null)
        {
            var w = new StringWriter();
            var doc = new GH_Document { FilePath = filePath };
            var canvas = Instances.ActiveCanvas;
            // Holds the inputs already reset since their component was created or named by again.
            // The first assignment clears an input, and later ones add to it.
            var set = new HashSet<IGH_Param>();
            GH_Component current = null;
            bool unsolved = false;
            void Solve()
            {
                if (!unsolved) return;
                unsolved = false;
                // NewSolution solves every expired object in the document, but only the current
                // component's outputs are printed.
                doc.NewSolution(false);
                Print(w, current);
            }
            var lines = definition.Split('\n');
            for (int n = 0; n < lines.Length; n++)
            {
                string line = lines[n].Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                // An error is written as line N (counting from 1) with its message, and the next
                // line is read. After a failed component line current stays null, so its input
                // lines report that there is no component.
                try
                {
                    if (line.StartsWith("component "))
                    {
                        Solve();
                        current = null;
                        string name = line.Substring(10).Trim();
                        var type = Creatable<GH_Component>(asm).FirstOrDefault(t => t.Name == name || t.FullName == name) ?? throw new Exception("no component " + name);
                        current = (GH_Component)Activator.CreateInstance(type);
                        doc.AddObject(current, false);
                        current.DocumentContextChanged(doc, GH_DocumentContext.Loaded);
                        unsolved = true;
                    }
                    else if (line.StartsWith("again "))
                    {
                        // An earlier component takes new inputs and solves again, with all that hangs on it.
                        Solve();
                        string name = line.Substring(6).Trim();
                        // LastOrDefault picks the most recently added object when several share
                        // the type name or nickname.
                        current = doc.Objects.LastOrDefault(o => o.GetType().Name == name || o.NickName == name) ?? throw new Exception("no earlier component " + name);
                        // Cleared so that each input named after again is replaced rather than
                        // appended to.
                        set.Clear();
                        // Marks the component and what depends on it as expired without solving.
                        // The pending Solve recomputes them once the new inputs are in.
                        current.ExpireSolution(false);
                        unsolved = true;
                    }
                    else if (current == null) throw new Exception("no component to give this to");
                    else if (line.StartsWith("click "))
                    {
                        Solve();
                        // For example, click 12.5,30 gives the point (12.5, 30). Fewer than two
                        // numbers make the indexing throw, which is reported as a line error.
                        var xy = line.Substring(6).Split(',').Select(s => float.Parse(s.Trim(), Inv)).ToArray();
                        Draw(current, canvas, null);
                        ((GH_ComponentAttributes)current.Attributes).RespondToMouseDown(canvas, new GH_CanvasMouseEvent(MouseButtons.Left, new PointF(xy[0], xy[1])));
                        canvas.DoEvents();
                        w.WriteLine($"click {xy[0].ToString(Inv)},{xy[1].ToString(Inv)}");
                        Print(w, current);
                    }
                    else if (line.StartsWith("render "))
                    {
                        Solve();
                        // A relative image name is placed in the definition's folder, or in the
                        // current folder when there is no FilePath. A rooted name is kept, since
                        // Path.Combine then returns it.
                        string file = Path.Combine(filePath == null ? Environment.CurrentDirectory : Path.GetDirectoryName(filePath), line.Substring(7).Trim());
                        Draw(current, canvas, file);
                        w.WriteLine("render " + file);
                    }
                    else
                    {
                        // Only the first = splits, so values may contain further = signs.
                        int eq = line.IndexOf('=');
                        if (eq < 0) throw new Exception("cannot read: " + line);
                        SetInput(doc, current, line.Substring(0, eq).Trim(), line.Substring(eq + 1), set);
                    }
                }
                catch (Exception e) { w.WriteLine($"line {n + 1}: {Message(e)}"); }
            }
            Solve();
            foreach (var c in doc.Objects.OfType<IDisposable>()) c.Dispose();
            return w.ToString();
        }

        static IGH_Param Find(IEnumerable<IGH_Param> ps, string name)
            => ps.FirstOrDefault(p => p.Name == name || p.NickName == name) ?? ps.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(p.NickName, name, StringComparison.OrdinalIgnoreCase));

        // `Name = v1; v2` (branch {0}) or `Name{0;1} = v1; v2`; values replace the default, <Component.Output> wires the input.
        static void SetInput(GH_Document doc, GH_Component c, string left, string right, HashSet<IGH_Param> set)
        {
            var path = new GH_Path(0);
            int brace = left.IndexOf('{');
            if (brace >= 0)
            {
                // X{0;1} gives path {0;1} and name X. A non-integer element makes int.Parse throw.
                path = new GH_Path(left.Substring(brace + 1).TrimEnd('}').Split(';').Select(s => int.Parse(s.Trim(), Inv)).ToArray());
                left = left.Substring(0, brace).Trim();
            }
            var p = Find(c.Params.Input, left) ?? throw new Exception($"{c.GetType().Name} has no input {left}");
            // Set.Add is true only the first time this input is named. For example, X{0} = 1
            // followed by X{1} = 2 clears X once and leaves two branches.
            if (set.Add(p)) { p.PersistentData.Clear(); p.Sources.Clear(); }
            foreach (string v in SplitValues(right))
            {
                if (v.StartsWith("<") && v.EndsWith(">"))
                {
                    // <Grid.Points> wires the output Points of the latest component whose type
                    // name or nickname is Grid. Without a dot the output name is empty.
                    string r = v.Substring(1, v.Length - 2);
                    int dot = r.IndexOf('.');
                    string comp = dot < 0 ? r : r.Substring(0, dot), output = dot < 0 ? "" : r.Substring(dot + 1);
                    var src = doc.Objects.LastOrDefault(o => o.GetType().Name == comp || o.NickName == comp) ?? throw new Exception("no earlier component " + comp);
                    p.Sources.Add(Find(src.Params.Output, output) ?? throw new Exception($"{comp} has no output {output}"));
                }
                else p.PersistentData.Append(Value(v), path);
            }
        }

        /// <summary>
        /// Splits on semicolons outside double quotes, keeping the quotes for Value to see, and
        /// drops empty pieces: "a;b"; 2;; gives "a;b" and 2.
        /// </summary>
        static IEnumerable<string> SplitValues(string s)
        {
            var parts = new List<string>();
            var cur = new StringBuilder();
            bool quoted = false;
            foreach (char ch in s)
            {
                if (ch == '"') quoted = !quoted;
                if (ch == ';' && !quoted) { parts.Add(cur.ToString().Trim()); cur.Clear(); }
                else cur.Append(ch);
            }
            parts.Add(cur.ToString().Trim());
            return parts.Where(x => x.Length > 0);
        }

        static IGH_Goo Value(string v)
        {
            // Tried in order: quoted text, an invariant-culture number (1e3 is 1000, while 1,5 is
            // not a number), lowercase true or false, then pt, line or polyline. Anything else
            // stays text.
            if (v.Length >= 2 && v.StartsWith("\"") && v.EndsWith("\"")) return new GH_String(v.Substring(1, v.Length - 2));
            if (double.TryParse(v, NumberStyles.Float, Inv, out double d)) return new GH_Number(d);
            if (v == "true" || v == "false") return new GH_Boolean(v == "true");
            var m = Regex.Match(v, @"^(pt|line|polyline)\((.*)\)$");
            if (!m.Success) return new GH_String(v);
            // Spaces around commas are removed and points are split on spaces, so pt(1, 2) becomes
            // the single point 1,2, and a missing Z is 0.
            var pts = Regex.Replace(m.Groups[2].Value.Trim(), @"\s*,\s*", ",").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Split(',').Select(x => double.Parse(x, Inv)).ToArray())
                .Select(c => new Point3d(c[0], c[1], c.Length > 2 ? c[2] : 0)).ToList();
            // pt takes the first point, line the first two, and polyline all of them.
            if (m.Groups[1].Value == "pt") return new GH_Point(pts[0]);
            if (m.Groups[1].Value == "line") return new GH_Line(new Line(pts[0], pts[1]));
            return new GH_Curve(new PolylineCurve(pts));
        }

        /// <summary>
        /// Writes a header, then each output with every item as path[index] and its formatted
        /// value, then error messages followed by warnings.
        /// </summary>
        static void Print(TextWriter w, GH_Component c)
        {
            w.WriteLine($"== {c.GetType().Name} ({c.NickName})");
            foreach (var p in c.Params.Output)
            {
                var data = p.VolatileData;
                w.WriteLine($"{p.Name} ({p.NickName}):{(data.DataCount == 0 ? " empty" : "")}");
                foreach (var path in data.Paths)
                {
                    var branch = data.get_Branch(path);
                    for (int i = 0; i < branch.Count; i++) w.WriteLine($"  {path}[{i}] {Format(branch[i])}");
                }
            }
            foreach (var level in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning })
                foreach (string m in c.RuntimeMessages(level)) w.WriteLine($"{level}: {m}");
        }

        // Numbers to 6 decimals, below 1 to 6 significant digits (a p of 1.38e-06 keeps its digits).
        static string Num(double d) => ((Math.Abs(d) < 1 ? double.Parse(d.ToString("G6", Inv), Inv) : Math.Round(d, 6)) + 0.0).ToString("R", Inv);
        static string Pt(Point3d p) => $"{Num(p.X)},{Num(p.Y)},{Num(p.Z)}";

        // Numbers, text, points and curves as coordinates, other objects by type and text.
        static string Format(object o)
        {
            // Goo is unwrapped to its plain value, such as a double for GH_Number, before the
            // cases are tried.
            if (o is IGH_Goo g) o = g.ScriptVariable();
            switch (o)
            {
                case null: return "null";
                case double d: return Num(d);
                case bool b: return b ? "true" : "false";
                case string s: return s;
                case Point3d p: return $"pt({Pt(p)})";
                case Line l: return $"line({Pt(l.From)} {Pt(l.To)})";
                // Any curve that is a polyline prints its vertices. LineCurve is labelled line and
                // the others polyline.
                case Curve c when c.TryGetPolyline(out Polyline pl): return $"{(c is LineCurve ? "line" : "polyline")}({string.Join(" ", pl.Select(Pt))})";
                case IFormattable f when o.GetType().IsPrimitive: return f.ToString(null, Inv);
                // Strings match earlier, so only other collections reach here, and their items
                // print with ToString rather than Format.
                case System.Collections.IEnumerable e: return $"[{string.Join(" ", e.Cast<object>())}]";
            }
            string text = o.ToString();
            // When ToString gives just the full type name, only the short name is printed.
            return text == o.GetType().FullName ? o.GetType().Name : $"{o.GetType().Name} {text}";
        }

        // Lays the attributes out and draws them (as Grasshopper does before a click can reach them); file: save as PNG.
        static void Draw(GH_Component c, GH_Canvas canvas, string file)
        {
            var a = (GH_ComponentAttributes)c.Attributes;
            a.PerformLayout();
            var b = a.Bounds;
            // Ceiling keeps fractional bounds from being cut, and the extra 20 adds a 10-pixel
            // margin on each side. With Bounds at 100,50 sized 80 by 60, the bitmap is 100 by 80,
            // and the translation -90,-40 puts the top-left corner at 10,10.
            using (var bmp = new Bitmap((int)Math.Ceiling(b.Width) + 20, (int)Math.Ceiling(b.Height) + 20))
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                g.TranslateTransform(10 - b.X, 10 - b.Y);
                // The canvas draws into the bitmap only for this call, and its Graphics is reset
                // afterwards.
                canvas.Graphics = g;
                a.RenderToCanvas(canvas, GH_CanvasChannel.Objects);
                canvas.Graphics = null;
                if (file != null) bmp.Save(file, ImageFormat.Png);
            }
        }
    }
}
