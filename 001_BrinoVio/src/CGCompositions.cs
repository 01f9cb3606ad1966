/*
 * Builds a set of XML layout strings for a character-generator overlay, one per theme, each
 * containing a logo image and three text blocks. The constructor first works out where the logo
 * file sits next to the running assembly. It then uses that path when concatenating the theme
 * strings, so PathToLogo must be assigned before Themes is built. The strings are built once, at
 * construction. Later changes to PathToLogo are not reflected in Themes unless the array is
 * rebuilt or replaced through its setter.
 */
using System;

namespace BrinoVio
{
    /// <summary>
    /// Holds no behaviour beyond its constructor. Callers read the two properties after creating an
    /// instance, and either property can be overwritten afterwards through its public setter.
    /// </summary>
    class CGCompositions
    {
        /// <summary>
        /// Always has four slots after construction. Slots 0, 1 and 2 hold complete XML documents,
        /// and slot 3 is null, so code that picks a theme by index must handle a null at index 3.
        /// Within every non-null string the same element ids are used: logo, block-title,
        /// block-exittitle and block-nex. The same text ids are also used: title, comment,
        /// exittitle, exitcomment and titlenex. Code that finds text by id therefore works the same
        /// whichever of the three themes is chosen.
        /// </summary>
        public string[] Themes { get; set; }

        /// <summary>
        /// Absolute file path of the logo image, ending in \Resources\logo.png. It is computed in
        /// the constructor and copied into each theme string at that moment. Assigning a new value
        /// later leaves the already built Themes strings unchanged.
        /// </summary>
        public string PathToLogo { get; set; }

        /// <summary>
        /// Two steps run in a fixed order. First the logo path is computed, then the theme strings
        /// are concatenated with that path inserted. Swapping the steps would embed a null
        /// PathToLogo. No file access happens here, so a missing logo.png is not detected at
        /// construction.
        /// </summary>
        public CGCompositions()
        {
            // The directory is taken as everything before the last backslash of the assembly's
            // file path, and the fixed relative path is appended to it. For example, a Location of
            // C:\App\bin\BrinoVio.exe has its last backslash just before BrinoVio.exe. Substring
            // keeps C:\App\bin, and appending gives C:\App\bin\Resources\logo.png. The ordinal
            // search compares characters exactly, without culture rules. If Location contains no
            // backslash, LastIndexOf returns -1 and Substring(0, -1) throws
            // ArgumentOutOfRangeException, so the constructor fails. Only the backslash is
            // searched for, so a path that uses forward slashes alone hits the same case.
            PathToLogo = System.Reflection.Assembly.GetExecutingAssembly().Location.Substring(0, System.Reflection.Assembly.GetExecutingAssembly().Location.LastIndexOf("\\", StringComparison.Ordinal)) + "\\Resources\\logo.png";
            // Each entry is one long concatenated string starting with a tab and using \r\n
            // between lines. The logo path passes through SecurityElement.Escape, which turns <,
            // >, &, " and ' into XML entities. This stops a path such as C:\a'b\ from ending the
            // single-quoted path attribute early; it becomes C:\a&apos;b\. The first two entries
            // carry extra spaces inside each line, while the third does not, but the elements
            // follow the same structure. In every entry, block-title and block-exittitle share one
            // position and size and differ only in their text ids. Block-nex sits lower, with
            // pos-y 0.2428 against 0.1399. The entries differ in colours, graphics types,
            // alignment and slide direction. The block-nex anchor is bottom-left in entry 0,
            // bottom-right in entry 1 and top-right in entry 2. Entry 2 also disables the shadow
            // on block-exittitle.
            Themes = new string[4] {
            "" +
  "\t<ml-chargen>\r\n" +
  "\t\t                        <video-props colorspace='ARGB32' interlace='bottom' extra-buffer='1'/>\r\n" +
  "\t\t                        <video-output background='Black(0)' top-video='no'>\r\n" +
  "\t\t\t                        <input-rect left='0.000%' right='0.000%' top='0.000%' bottom='0.000%'/>\r\n" +
  "\t\t\t                        <output-rect left='0.000%' right='0.000%' top='0.000%' bottom='0.000%'/>\r\n" +
  "\t\t                        </video-output>\r\n" +
  "\t\t                        <cg-items>\r\n" +
  "\t\t\t                        <cg-item id='logo' pos-x='5.0000000000000003e-002' pos-y='4.9382716049382713e-002' size-x='0.125' size-y='0.16666666666666666'>\r\n" +
  "\t\t\t\t                        <img path='"+ System.Security.SecurityElement.Escape(PathToLogo) +"'/>\r\n"+
  "\t\t\t\t                        <cg-props pos-x='36' pos-y='24' show='no' move-type='accel-both' alpha='255' bg-color='Black(0)' pixel-ar='0.' play-mode='loop' interlace='auto' scale='fit-ar' align='top-left' width='90' height='81' pause='no' edges-smooth='0'>\r\n" +
  "\t\t\t\t\t                        <indent left='0' right='0' top='0' bottom='0' use-for-bg='no'/>\r\n" +
  "\t\t\t\t\t                        <group-indent left='0' right='0' top='0' bottom='0'/>\r\n" +
  "\t\t\t\t                        </cg-props>\r\n" +
  "\t\t\t                        </cg-item>\r\n" +
  "\t\t\t                        <cg-item id='block-title' group-type='block' on-show='fade, left, blur' on-hide='fade, left, blur' intro-delay='0.0' exit-delay='0.0' exit-time='0.5' pos-x='0.' pos-y='0.13991769547325103' size-x='0.44400000000000001' size-y='0.10100000000000001'>\r\n" +
  "\t\t\t\t                        <graphics type='rect' outline='2' color='blue(150)/blue(50)'/>\r\n" +
  "\t\t\t\t                        <cg-props align='right' indent='-2,0,-2,-2' group-indent='40,8' pos-x='0' pos-y='68' alpha='255' show='no' move-type='accel-both' bg-color='Black(0)' pixel-ar='0.' play-mode='loop' interlace='auto' scale='fit-ar' width='320' height='49' pause='no' edges-smooth='0'>\r\n" +
  "\t\t\t\t\t                        <indent left='-2' right='-2' top='0' bottom='-2' use-for-bg='no'/>\r\n" +
  "\t\t\t\t\t                        <group-indent left='40' right='40' top='8' bottom='8'/>\r\n" +
  "\t\t\t\t                        </cg-props>\r\n" +
  "\t\t\t\t                        <effects>\r\n" +
  "\t\t\t\t\t                        <shadow enabled='yes'/>\r\n" +
  "\t\t\t\t                        </effects>\r\n" +
  "\t\t\t\t                        <anchor item='auto' screen='bottom-left'/>\r\n" +
  "\t\t\t\t                        <block align='right' indent='-2,0,-2,-2' group-indent='40,8' effects='shadow' height='10%'>\r\n" +
  "\t\t\t\t\t                        <background type='rect' outline='2' color='blue(150)/blue(50)'/>\r\n" +
  "\t\t\t\t\t                        <text id='title' width='100%' style='uppercase' bold='true' color='white'>Some text</text>\r\n" +
  "\t\t\t\t\t                        <text id='comment' width='100%' color='yellow'>Comment text</text>\r\n" +
  "\t\t\t\t                        </block>\r\n" +
  "\t\t\t                        </cg-item>\r\n" +
  "\t\t\t                        <cg-item id='block-exittitle' group-type='block' on-show='fade, left, blur' on-hide='fade, left, blur' intro-delay='0.0' exit-delay='0.0' exit-time='0.5' pos-x='0.' pos-y='0.13991769547325103' size-x='0.44400000000000001' size-y='0.10100000000000001'>\r\n" +
  "\t\t\t\t                        <graphics type='rect' outline='2' color='blue(150)/blue(50)'/>\r\n" +
  "\t\t\t\t                        <cg-props align='right' indent='-2,0,-2,-2' group-indent='40,8' pos-x='0' pos-y='68' alpha='255' show='no' move-type='accel-both' bg-color='Black(0)' pixel-ar='0.' play-mode='loop' interlace='auto' scale='fit-ar' width='320' height='49' pause='no' edges-smooth='0'>\r\n" +
  "\t\t\t\t\t                        <indent left='-2' right='-2' top='0' bottom='-2' use-for-bg='no'/>\r\n" +
  "\t\t\t\t\t                        <group-indent left='40' right='40' top='8' bottom='8'/>\r\n" +
  "\t\t\t\t                        </cg-props>\r\n" +
  "\t\t\t\t                        <effects>\r\n" +
  "\t\t\t\t\t                        <shadow enabled='yes'/>\r\n" +
  "\t\t\t\t                        </effects>\r\n" +
  "\t\t\t\t                        <anchor item='auto' screen='bottom-left'/>\r\n" +
  "\t\t\t\t                        <block align='right' indent='-2,0,-2,-2' group-indent='40,8' effects='shadow' height='10%'>\r\n" +
  "\t\t\t\t\t                        <background type='rect' outline='2' color='blue(150)/blue(50)'/>\r\n" +
  "\t\t\t\t\t                        <text id='exittitle' width='100%' style='uppercase' bold='true' color='white'>Some text</text>\r\n" +
  "\t\t\t\t\t                        <text id='exitcomment' width='100%' color='yellow'>Comment text</text>\r\n" +
  "\t\t\t\t                        </block>\r\n" +
  "\t\t\t                        </cg-item>\r\n" +
  "\t\t\t                        <cg-item id='block-nex' group-type='block' on-show='left' on-hide='left' intro-delay='0.0' exit-delay='0.0' exit-time='0.5' pos-x='0.' pos-y='0.24279835390946503' size-x='0.44400000000000001' size-y='6.0999999999999999e-002'>\r\n" +
  "\t\t\t\t                        <graphics type='block-1' corners='2,3' outline='2' color='blue(50)-blue(150)'/>\r\n" +
  "\t\t\t\t                        <cg-props indent='-2,2,2,2' group-indent='40,6' pos-x='0' pos-y='118' alpha='255' show='no' move-type='accel-both' bg-color='Black(0)' pixel-ar='0.' play-mode='loop' interlace='auto' scale='fit-ar' align='top-left' width='320' height='30' pause='no' edges-smooth='0'>\r\n" +
  "\t\t\t\t\t                        <indent left='-2' right='2' top='2' bottom='2' use-for-bg='no'/>\r\n" +
  "\t\t\t\t\t                        <group-indent left='40' right='40' top='6' bottom='6'/>\r\n" +
  "\t\t\t\t                        </cg-props>\r\n" +
  "\t\t\t\t                        <effects>\r\n" +
  "\t\t\t\t\t                        <shadow enabled='yes'/>\r\n" +
  "\t\t\t\t                        </effects>\r\n" +
  "\t\t\t\t                        <anchor item='auto' screen='bottom-left'/>\r\n" +
  "\t\t\t\t                        <block indent='-2,2,2,2' group-indent='40,6' effects='shadow' height='6%'>\r\n" +
  "\t\t\t\t\t                        <background type='block-1' corners='2,3' outline='2' color='blue(50)-blue(150)'/>\r\n" +
  "\t\t\t\t\t                        <line width='100%' align='right'>\r\n" +
  "\t\t\t\t\t\t                        <text style='uppercase' bold='true' color='white'>next:  </text>\r\n" +
  "\t\t\t\t\t\t                        <text id='titlenex' color='yellow'>New Clip name</text>\r\n" +
  "\t\t\t\t\t                        </line>\r\n" +
  "\t\t\t\t                        </block>\r\n" +
  "\t\t\t                        </cg-item>\r\n" +
  "\t\t                        </cg-items>\r\n" +
  "\t\t                        <cg-schedule>\r\n" +
  "\t\t\t                        <timeline-file/>\r\n" +
  "\t\t                        </cg-schedule>\r\n" +
  "\t\t                        <cg-compositions/>\r\n" +
  "\t                        </ml-chargen>"
    ,
  "" +
  "\t<ml-chargen>\r\n" +
  "\t\t                        <video-props colorspace='ARGB32' interlace='bottom' extra-buffer='1'/>\r\n" +
  "\t\t                        <video-output background='Black(0)' top-video='no'>\r\n" +
  "\t\t\t                        <input-rect left='0.000%' right='0.000%' top='0.000%' bottom='0.000%'/>\r\n" +
  "\t\t\t                        <output-rect left='0.000%' right='0.000%' top='0.000%' bottom='0.000%'/>\r\n" +
  "\t\t                        </video-output>\r\n" +
  "\t\t                        <cg-items>\r\n" +
  "\t\t\t                        <cg-item id='logo' pos-x='5.0000000000000003e-002' pos-y='4.9382716049382713e-002' size-x='0.125' size-y='0.16666666666666666'>\r\n" +
  "\t\t\t\t                        <img path='"+ System.Security.SecurityElement.Escape(PathToLogo) +"'/>\r\n" +
  "\t\t\t\t                        <cg-props pos-x='36' pos-y='24' show='no' move-type='accel-both' alpha='255' bg-color='Black(0)' pixel-ar='0.' play-mode='loop' interlace='auto' scale='fit-ar' align='top-left' width='90' height='81' pause='no' edges-smooth='0'>\r\n" +
  "\t\t\t\t\t                        <indent left='0' right='0' top='0' bottom='0' use-for-bg='no'/>\r\n" +
  "\t\t\t\t\t                        <group-indent left='0' right='0' top='0' bottom='0'/>\r\n" +
  "\t\t\t\t                        </cg-props>\r\n" +
  "\t\t\t                        </cg-item>\r\n" +
  "\t\t\t                        <cg-item id='block-title' group-type='block' on-show='fade, left, blur' on-hide='fade, left, blur' intro-delay='0.0' exit-delay='0.0' exit-time='0.5' pos-x='0.' pos-y='0.13991769547325103' size-x='0.44444444444444442' size-y='0.10082304526748971'>\r\n" +
  "\t\t\t\t                        <graphics type='block-3' outline='2' color='green(150)/yellow(150)'/>\r\n" +
  "\t\t\t\t                        <cg-props align='right' indent='-2,0,-2,-2' group-indent='40,8' pos-x='0' pos-y='68' alpha='255' show='no' move-type='accel-both' bg-color='Black(0)' pixel-ar='0.' play-mode='loop' interlace='auto' scale='fit-ar' width='320' height='49' pause='no' edges-smooth='0'>\r\n" +
  "\t\t\t\t\t                        <indent left='-2' right='-2' top='0' bottom='-2' use-for-bg='no'/>\r\n" +
  "\t\t\t\t\t                        <group-indent left='40' right='40' top='8' bottom='8'/>\r\n" +
  "\t\t\t\t                        </cg-props>\r\n" +
  "\t\t\t\t                        <effects>\r\n" +
  "\t\t\t\t\t                        <shadow enabled='yes'/>\r\n" +
  "\t\t\t\t                        </effects>\r\n" +
  "\t\t\t\t                        <anchor item='auto' screen='bottom-left'/>\r\n" +
  "\t\t\t\t                        <block align='right' indent='-2,0,-2,-2' group-indent='40,8' effects='shadow' height='10%'>\r\n" +
  "\t\t\t\t\t                        <background type='block-3' outline='2' color='green(150)/yellow(150)'/>\r\n" +
  "\t\t\t\t\t                        <text id='title' width='100%' style='uppercase' bold='true' color='white'>Some text</text>\r\n" +
  "\t\t\t\t\t                        <text id='comment' width='100%' color='black'>Comment text</text>\r\n" +
  "\t\t\t\t                        </block>\r\n" +
  "\t\t\t                        </cg-item>\r\n" +
  "\t\t\t                        <cg-item id='block-exittitle' group-type='block' on-show='fade, left, blur' on-hide='fade, left, blur' intro-delay='0.0' exit-delay='0.0' exit-time='0.5' pos-x='0.' pos-y='0.13991769547325103' size-x='0.44444444444444442' size-y='0.10082304526748971'>\r\n" +
  "\t\t\t\t                        <graphics type='block-3' outline='2' color='green(150)/yellow(150)'/>\r\n" +
  "\t\t\t\t                        <cg-props align='right' indent='-2,0,-2,-2' group-indent='40,8' pos-x='0' pos-y='68' alpha='255' show='no' move-type='accel-both' bg-color='Black(0)' pixel-ar='0.' play-mode='loop' interlace='auto' scale='fit-ar' width='320' height='49' pause='no' edges-smooth='0'>\r\n" +
  "\t\t\t\t\t                        <indent left='-2' right='-2' top='0' bottom='-2' use-for-bg='no'/>\r\n" +
  "\t\t\t\t\t                        <group-indent left='40' right='40' top='8' bottom='8'/>\r\n" +
  "\t\t\t\t                        </cg-props>\r\n" +
  "\t\t\t\t                        <effects>\r\n" +
  "\t\t\t\t\t                        <shadow enabled='yes'/>\r\n" +
  "\t\t\t\t                        </effects>\r\n" +
  "\t\t\t\t                        <anchor item='auto' screen='bottom-left'/>\r\n" +
  "\t\t\t\t                        <block align='right' indent='-2,0,-2,-2' group-indent='40,8' effects='shadow' height='10%'>\r\n" +
  "\t\t\t\t\t                        <background type='block-3' outline='2' color='green(150)/yellow(150)'/>\r\n" +
  "\t\t\t\t\t                        <text id='exittitle' width='100%' style='uppercase' bold='true' color='white'>Some text</text>\r\n" +
  "\t\t\t\t\t                        <text id='exitcomment' width='100%' color='black'>Comment text</text>\r\n" +
  "\t\t\t\t                        </block>\r\n" +
  "\t\t\t                        </cg-item>\r\n" +
  "\t\t\t                        <cg-item id='block-nex' group-type='block' on-show='right' on-hide='right' intro-delay='0.0' exit-delay='0.0' exit-time='0.5' pos-x='0.' pos-y='0.24279835390946503' size-x='0.44444444444444442' size-y='6.1728395061728392e-002'>\r\n" +
  "\t\t\t\t                        <graphics type='block-1' corners='1,1' outline='2' color='green(150)-green(50)'/>\r\n" +
  "\t\t\t\t                        <cg-props indent='-2,2,2,2' group-indent='60,6,6,6' pos-x='0' pos-y='118' alpha='255' show='no' move-type='accel-both' bg-color='Black(0)' pixel-ar='0.' play-mode='loop' interlace='auto' scale='fit-ar' align='top-left' width='320' height='30' pause='no' edges-smooth='0'>\r\n" +
  "\t\t\t\t\t                        <indent left='-2' right='2' top='2' bottom='2' use-for-bg='no'/>\r\n" +
  "\t\t\t\t\t                        <group-indent left='60' right='6' top='6' bottom='6'/>\r\n" +
  "\t\t\t\t                        </cg-props>\r\n" +
  "\t\t\t\t                        <effects>\r\n" +
  "\t\t\t\t\t                        <shadow enabled='yes'/>\r\n" +
  "\t\t\t\t                        </effects>\r\n" +
  "\t\t\t\t                        <anchor item='auto' screen='bottom-right'/>\r\n" +
  "\t\t\t\t                        <block indent='-2,2,2,2' group-indent='60,6,6,6' effects='shadow' height='6%'>\r\n" +
  "\t\t\t\t\t                        <background type='block-1' corners='1,1' outline='2' color='green(150)-green(50)'/>\r\n" +
  "\t\t\t\t\t                        <line width='100%' align='right'>\r\n" +
  "\t\t\t\t\t\t                        <text style='uppercase' bold='true' color='blue'>next:  </text>\r\n" +
  "\t\t\t\t\t\t                        <text id='titlenex' color='white'>New Clip name</text>\r\n" +
  "\t\t\t\t\t                        </line>\r\n" +
  "\t\t\t\t                        </block>\r\n" +
  "\t\t\t                        </cg-item>\r\n" +
  "\t\t                        </cg-items>\r\n" +
  "\t\t                        <cg-schedule>\r\n" +
  "\t\t\t                        <timeline-file/>\r\n" +
  "\t\t                        </cg-schedule>\r\n" +
  "\t\t                        <cg-compositions/>\r\n" +
  "\t                        </ml-chargen>"
    ,
  "\t<ml-chargen>\r\n" +
  "\t\t<video-props colorspace='ARGB32' interlace='bottom' extra-buffer='1'/>\r\n" +
  "\t\t<video-output background='Black(0)' top-video='no'>\r\n" +
  "\t\t\t<input-rect left='0.000%' right='0.000%' top='0.000%' bottom='0.000%'/>\r\n" +
  "\t\t\t<output-rect left='0.000%' right='0.000%' top='0.000%' bottom='0.000%'/>\r\n" +
  "\t\t</video-output>\r\n" +
  "\t\t<cg-items>\r\n" +
  "\t\t\t<cg-item id='logo' pos-x='5.0000000000000003e-002' pos-y='4.9382716049382713e-002' size-x='0.125' size-y='0.16666666666666666'>\r\n" +
  "\t\t\t\t<img path='"+ System.Security.SecurityElement.Escape(PathToLogo) +"'/>\r\n" +
  "\t\t\t\t<cg-props pos-x='36' pos-y='24' show='no' move-type='accel-both' alpha='255' bg-color='Black(0)' pixel-ar='0.' play-mode='loop' interlace='auto' scale='fit-ar' align='top-left' width='90' height='81' pause='no' edges-smooth='0'>\r\n" +
  "\t\t\t\t\t<indent left='0' right='0' top='0' bottom='0' use-for-bg='no'/>\r\n" +
  "\t\t\t\t\t<group-indent left='0' right='0' top='0' bottom='0'/>\r\n" +
  "\t\t\t\t</cg-props>\r\n" +
  "\t\t\t</cg-item>\r\n" +
  "\t\t\t<cg-item id='block-title' group-type='block' on-show='fade, left, blur' on-hide='fade, left, blur' intro-delay='0.0' exit-delay='0.0' exit-time='0.5' pos-x='0.' pos-y='0.13991769547325103' size-x='0.44444444444444442' size-y='0.10082304526748971'>\r\n" +
  "\t\t\t\t<graphics type='block-5' outline='0' color='#B58AD0(150)*white(150)'/>\r\n" +
  "\t\t\t\t<cg-props align='center' indent='-2,0,-2,-2' group-indent='8,8' pos-x='0' pos-y='68' alpha='255' show='no' move-type='accel-both' bg-color='Black(0)' pixel-ar='0.' play-mode='loop' interlace='auto' scale='fit-ar' width='320' height='49' pause='no' edges-smooth='0'>\r\n" +
  "\t\t\t\t\t<indent left='-2' right='-2' top='0' bottom='-2' use-for-bg='no'/>\r\n" +
  "\t\t\t\t\t<group-indent left='8' right='8' top='8' bottom='8'/>\r\n" +
  "\t\t\t\t</cg-props>\r\n" +
  "\t\t\t\t<effects>\r\n" +
  "\t\t\t\t\t<shadow enabled='yes'/>\r\n" +
  "\t\t\t\t</effects>\r\n" +
  "\t\t\t\t<anchor item='auto' screen='bottom-left'/>\r\n" +
  "\t\t\t\t<block align='center' indent='-2,0,-2,-2' group-indent='8,8' effects='shadow' height='10%'>\r\n" +
  "\t\t\t\t\t<background type='block-5' outline='0' color='#B58AD0(150)*white(150)'/>\r\n" +
  "\t\t\t\t\t<text id='title' width='100%' style='uppercase' bold='true' color='#3113A8'>Some text</text>\r\n" +
  "\t\t\t\t\t<text id='comment' width='100%' color='black'>Comment text</text>\r\n" +
  "\t\t\t\t</block>\r\n" +
  "\t\t\t</cg-item>\r\n" +
  "\t\t\t<cg-item id='block-exittitle' group-type='block' on-show='fade, left, blur' on-hide='fade, left, blur' intro-delay='0.0' exit-delay='0.0' exit-time='0.5' pos-x='0.' pos-y='0.13991769547325103' size-x='0.44444444444444442' size-y='0.10082304526748971'>\r\n" +
  "\t\t\t\t<graphics type='block-5' outline='0' color='#B58AD0(150)*white(150)'/>\r\n" +
  "\t\t\t\t<cg-props align='center' indent='-2,0,-2,-2' group-indent='8,8' pos-x='0' pos-y='68' alpha='255' show='no' move-type='accel-both' bg-color='Black(0)' pixel-ar='0.' play-mode='loop' interlace='auto' scale='fit-ar' width='320' height='49' pause='no' edges-smooth='0'>\r\n" +
  "\t\t\t\t\t<indent left='-2' right='-2' top='0' bottom='-2' use-for-bg='no'/>\r\n" +
  "\t\t\t\t\t<group-indent left='8' right='8' top='8' bottom='8'/>\r\n" +
  "\t\t\t\t</cg-props>\r\n" +
  "\t\t\t\t<effects>\r\n" +
  "\t\t\t\t\t<shadow enabled='no'/>\r\n" +
  "\t\t\t\t</effects>\r\n" +
  "\t\t\t\t<anchor item='auto' screen='bottom-left'/>\r\n" +
  "\t\t\t\t<block align='center' indent='-2,0,-2,-2' group-indent='8,8' effects='shadow' height='10%'>\r\n" +
  "\t\t\t\t\t<background type='block-5' outline='0' color='#B58AD0(150)*white(150)'/>\r\n" +
  "\t\t\t\t\t<text id='exittitle' width='100%' style='uppercase' bold='true' color='#3113A8'>Some text</text>\r\n" +
  "\t\t\t\t\t<text id='exitcomment' width='100%' color='black'>Comment text</text>\r\n" +
  "\t\t\t\t</block>\r\n" +
  "\t\t\t</cg-item>\r\n" +
  "\t\t\t<cg-item id='block-nex' group-type='block' on-show='right' on-hide='right' intro-delay='0.0' exit-delay='0.0' exit-time='0.5' pos-x='0.' pos-y='0.24279835390946503' size-x='0.44444444444444442' size-y='6.1728395061728392e-002'>\r\n" +
  "\t\t\t\t<graphics type='block-1' corners='1,1' outline='2' color='#B58AD0(150)/white(150)'/>\r\n" +
  "\t\t\t\t<cg-props indent='-2,2,2,2' group-indent='60,6,6,6' pos-x='0' pos-y='118' alpha='255' show='no' move-type='accel-both' bg-color='Black(0)' pixel-ar='0.' play-mode='loop' interlace='auto' scale='fit-ar' align='top-left' width='320' height='30' pause='no' edges-smooth='0'>\r\n" +
  "\t\t\t\t\t<indent left='-2' right='2' top='2' bottom='2' use-for-bg='no'/>\r\n" +
  "\t\t\t\t\t<group-indent left='60' right='6' top='6' bottom='6'/>\r\n" +
  "\t\t\t\t</cg-props>\r\n" +
  "\t\t\t\t<effects>\r\n" +
  "\t\t\t\t\t<shadow enabled='yes'/>\r\n" +
  "\t\t\t\t</effects>\r\n" +
  "\t\t\t\t<anchor item='auto' screen='top-right'/>\r\n" +
  "\t\t\t\t<block indent='-2,2,2,2' group-indent='60,6,6,6' effects='shadow' height='6%'>\r\n" +
  "\t\t\t\t\t<background type='block-1' corners='1,1' outline='2' color='#B58AD0(150)/white(150)'/>\r\n" +
  "\t\t\t\t\t<line width='100%' align='right'>\r\n" +
  "\t\t\t\t\t\t<text style='uppercase' bold='true' color='blue'>next:  </text>\r\n" +
  "\t\t\t\t\t\t<text id='titlenex' color='white'>New Clip name</text>\r\n" +
  "\t\t\t\t\t</line>\r\n" +
  "\t\t\t\t</block>\r\n" +
  "\t\t\t</cg-item>\r\n" +
  "\t\t</cg-items>\r\n" +
  "\t\t<cg-schedule>\r\n" +
  "\t\t\t<timeline-file/>\r\n" +
  "\t\t</cg-schedule>\r\n" +
  "\t\t<cg-compositions/>\r\n" +
  "\t</ml-chargen>",
  null
       };
        }
    }
}
