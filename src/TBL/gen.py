#!/usr/bin/env python3
# Generates src/TBL/Data/<T>.cs from Tables.fbs (the subset used there: tables with scalar, string and
# vector fields). The output has the shape flatc's C# generator gives for the Google.FlatBuffers runtime:
# per table an accessor struct and the static builder methods. (flatc itself rejects the schema's field
# names that equal a table name, which the game code reads, so this script stands in for it.)
# Run: python3 src/TBL/gen.py
import os, re
here = os.path.dirname(os.path.abspath(__file__))
src = open(os.path.join(here, 'Tables.fbs')).read()
src = re.sub(r'//[^\n]*', '', src)
SCALAR = {'bool': ('bool', 'Bool', 1, 'false'), 'int': ('int', 'Int', 4, '0'), 'long': ('long', 'Long', 8, '0'),
          'float': ('float', 'Float', 4, '0.0f'), 'double': ('double', 'Double', 8, '0.0')}
tables = {}
for m in re.finditer(r'table\s+(\w+)\s*\{([^}]*)\}', src):
    fields = []
    for f in m.group(2).split(';'):
        f = f.strip()
        if not f: continue
        fm = re.match(r'(\w+)\s*:\s*(\[?)(\w+)\]?\s*(\(key\))?$', f)
        fields.append((fm.group(1), fm.group(3), fm.group(2) == '[', bool(fm.group(4))))
    tables[m.group(1)] = fields

def gen_table(name, fields, root):
    L = []
    w = L.append
    w('  public struct %s : IFlatbufferObject' % name)
    w('  {')
    w('    private Table __p;')
    w('    public ByteBuffer ByteBuffer { get { return __p.bb; } }')
    w('    public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_25_2_10(); }')
    w('    public static %s GetRootAs%s(ByteBuffer _bb) { return GetRootAs%s(_bb, new %s()); }' % (name, name, name, name))
    w('    public static %s GetRootAs%s(ByteBuffer _bb, %s obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }' % (name, name, name))
    w('    public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }')
    w('    public %s __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }' % name)
    w('')
    for i, (fn, ty, vec, key) in enumerate(fields):
        o = 4 + 2 * i
        if vec:
            if ty in SCALAR:
                cs, acc, size, dflt = SCALAR[ty]
                w('    public %s %s(int j) { int o = __p.__offset(%d); return o != 0 ? __p.bb.Get%s(__p.__vector(o) + j * %d) : (%s)%s; }' % (cs, fn, o, acc, size, cs, dflt))
            elif ty == 'string':
                w('    public string %s(int j) { int o = __p.__offset(%d); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }' % (fn, o))
            else:
                w('    public %s? %s(int j) { int o = __p.__offset(%d); return o != 0 ? (%s?)(new %s()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }' % (ty, fn, o, ty, ty))
            w('    public int %sLength { get { int o = __p.__offset(%d); return o != 0 ? __p.__vector_len(o) : 0; } }' % (fn, o))
        elif ty == 'string':
            w('    public string %s { get { int o = __p.__offset(%d); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }' % (fn, o))
        else:
            cs, acc, size, dflt = SCALAR[ty]
            if ty == 'bool':
                w('    public bool %s { get { int o = __p.__offset(%d); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : (bool)false; } }' % (fn, o))
            else:
                w('    public %s %s { get { int o = __p.__offset(%d); return o != 0 ? __p.bb.Get%s(o + __p.bb_pos) : (%s)%s; } }' % (cs, fn, o, acc, cs, dflt))
    w('')
    # builders
    def ptype(fn, ty, vec):
        if vec or ty == 'string': return 'StringOffset' if (ty == 'string' and not vec) else 'VectorOffset'
        return SCALAR[ty][0]
    def pname(fn, ty, vec):
        return fn + 'Offset' if (vec or ty not in SCALAR) else fn
    args = ', '.join('%s %s = %s' % (ptype(*f[:3]), pname(*f[:3]), ('default(%s)' % ptype(*f[:3])) if (f[2] or f[1] not in SCALAR) else SCALAR[f[1]][3]) for f in fields)
    w('    public static Offset<%s> Create%s(FlatBufferBuilder builder%s)' % (name, name, (', ' + args) if args else ''))
    w('    {')
    w('      builder.StartTable(%d);' % len(fields))
    # flatc adds larger fields first
    def fsize(f):
        return 4 if (f[2] or f[1] not in SCALAR) else SCALAR[f[1]][2]
    for f in sorted(fields, key=lambda f: -fsize(f)):
        w('      %s.Add%s(builder, %s);' % (name, f[0], pname(*f[:3])))
    w('      return %s.End%s(builder);' % (name, name))
    w('    }')
    w('')
    w('    public static void Start%s(FlatBufferBuilder builder) { builder.StartTable(%d); }' % (name, len(fields)))
    for i, (fn, ty, vec, key) in enumerate(fields):
        if vec or ty not in SCALAR:
            pt = 'StringOffset' if (ty == 'string' and not vec) else 'VectorOffset'
            w('    public static void Add%s(FlatBufferBuilder builder, %s %sOffset) { builder.AddOffset(%d, %sOffset.Value, 0); }' % (fn, pt, fn, i, fn))
            if vec:
                if ty in SCALAR:
                    cs, acc, size, dflt = SCALAR[ty]
                    w('    public static VectorOffset Create%sVector(FlatBufferBuilder builder, %s[] data) { builder.StartVector(%d, data.Length, %d); for (int i = data.Length - 1; i >= 0; i--) builder.Add%s(data[i]); return builder.EndVector(); }' % (fn, cs, size, size, acc))
                    w('    public static void Start%sVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(%d, numElems, %d); }' % (fn, size, size))
                else:
                    et = 'StringOffset' if ty == 'string' else 'Offset<%s>' % ty
                    w('    public static VectorOffset Create%sVector(FlatBufferBuilder builder, %s[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }' % (fn, et))
                    w('    public static void Start%sVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }' % fn)
        else:
            cs, acc, size, dflt = SCALAR[ty]
            w('    public static void Add%s(FlatBufferBuilder builder, %s %s) { builder.Add%s(%d, %s, %s); }' % (fn, cs, fn, acc, i, fn, dflt))
    w('    public static Offset<%s> End%s(FlatBufferBuilder builder)' % (name, name))
    w('    {')
    w('      int o = builder.EndTable();')
    w('      return new Offset<%s>(o);' % name)
    w('    }')
    if root:
        w('    public static void Finish%sBuffer(FlatBufferBuilder builder, Offset<%s> offset) { builder.Finish(offset.Value); }' % (name, name))
    w('  }')
    return L

outdir = os.path.join(here, 'Data')
for name in tables:
    if name.startswith('C') and name[1:] in tables: continue
    row = 'C' + name
    L = ['// <auto-generated>', '//  Generated by src/TBL/gen.py from src/TBL/Tables.fbs; do not edit by hand.', '// </auto-generated>', '',
         'namespace TBL.Data', '{', '', 'using global::System;', 'using global::System.Collections.Generic;', 'using global::Google.FlatBuffers;', '']
    L += gen_table(name, tables[name], True)
    L.append('')
    L += gen_table(row, tables[row], False)
    L += ['', '', '}', '']
    open(os.path.join(outdir, name + '.cs'), 'w').write('\n'.join(L))
