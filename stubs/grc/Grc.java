// Stand-in for the font and string resource converter grc.jar. No glyphs are drawn: the .BIN
// holds only the character table, and the .C holds each entry's text as a zero-terminated array.
import java.io.*;
import java.nio.charset.StandardCharsets;
import java.nio.file.*;
import java.util.*;
import java.util.regex.*;

public class Grc {
    public static void main(String[] args) throws IOException {
        Map<String, String> options = new HashMap<>();
        for (int i = 0; i + 1 < args.length; i += 2) {
            options.put(args[i], args[i + 1]);
        }
        Path in = Paths.get(options.get("-R").replace('\\', '/'));
        String out = options.get("-O").replace('\\', '/');
        String name = options.get("-X");

        // An entry is a label and a colon at the start of a line, its text, and a "//" comment
        // that ends the entry at its line end; the text may span lines.
        String resource = new String(Files.readAllBytes(in), StandardCharsets.UTF_16);
        Matcher entry = Pattern.compile("^\\w+:(.*?)//[^\\r\\n]*", Pattern.MULTILINE | Pattern.DOTALL).matcher(resource);
        StringBuilder c = new StringBuilder();
        TreeSet<Character> characters = new TreeSet<>();
        for (int n = 0; entry.find(); n++) {
            String text = entry.group(1).replaceAll("\\A[\\t ]+|[\\t ]+\\z", "");
            c.append("const XCHAR ").append(name).append('_').append(n).append("[] = {");
            for (char ch : text.toCharArray()) {
                c.append(String.format("0x%04X, ", (int) ch));
                characters.add(ch);
            }
            c.append("0x0000 };\n");
        }
        Files.write(Paths.get(out.replaceAll("\\.[^./]*$", "") + ".C"), c.toString().getBytes(StandardCharsets.US_ASCII));

        ByteArrayOutputStream table = new ByteArrayOutputStream();
        for (char ch : characters) {
            table.write(ch & 0xFF);
            table.write(ch >> 8);
        }
        Files.write(Paths.get(out), table.toByteArray());
    }
}
