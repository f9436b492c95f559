#!/usr/bin/env python3
# Stand-in for a user's external parser: it is not part of codeexternalparserreplay.
# It speaks the external parser protocol (started as `braceparser.py shell <flag file>`, then
# three lines a file: file path, encoding, descriptor path; answers OK or KO; `end` stops it)
# and parses a small brace language line by line:
#   a line ending in '{' opens a container, a line that is only '}' closes it,
#   a line starting with '#' is a comment and is skipped (so it is lost from the tree),
#   any other line is a plain node. Unbalanced braces are answered with KO.
# Spans are offsets in UTF-16 code units, both ends included.
import json
import re
import sys


def utf16_length(text):
    return len(text.encode('utf-16-le')) // 2


def describe(text):
    root = {'type': 'file', 'children': []}
    stack = [root]
    offset = 0
    for line in re.findall(r'[^\n]*\n|[^\n]+', text):
        span = [offset, offset + utf16_length(line) - 1]
        offset = span[1] + 1
        stripped = line.strip()
        if stripped.startswith('#'):
            continue
        if stripped == '}':
            if len(stack) == 1:
                return None
            stack.pop()['footerSpan'] = span
            continue
        if stripped.endswith('{'):
            node = {'type': 'container', 'name': stripped, 'headerSpan': span, 'children': []}
            stack[-1]['children'].append(node)
            stack.append(node)
            continue
        stack[-1]['children'].append({'type': 'line', 'name': stripped, 'span': span})
    if len(stack) != 1:
        return None
    root['footerSpan'] = [0, -1]
    return root


def to_yaml(node, indent):
    lines = []
    for key, value in node.items():
        if key == 'children':
            lines.append('%s%s:%s' % (indent, key, '' if value else ' []'))
            for child in value:
                child_lines = to_yaml(child, indent + '    ')
                child_lines[0] = indent + '  - ' + child_lines[0][len(indent) + 4:]
                lines.extend(child_lines)
        elif isinstance(value, list):
            lines.append('%s%s: [%d, %d]' % (indent, key, value[0], value[1]))
        else:
            lines.append('%s%s: %s' % (indent, key, json.dumps(value, ensure_ascii=False)))
    return lines


def main():
    if len(sys.argv) != 3 or sys.argv[1] != 'shell':
        sys.stderr.write('usage: braceparser.py shell <flag file>\n')
        return 1
    open(sys.argv[2], 'w').close()
    while True:
        path = sys.stdin.readline().strip()
        if not path or path == 'end':
            return 0
        encoding = sys.stdin.readline().strip()
        output = sys.stdin.readline().strip()
        with open(path, encoding=encoding, newline='') as source:
            tree = describe(source.read())
        if tree is not None:
            with open(output, 'w', encoding='utf-8') as descriptor:
                descriptor.write('\n'.join(to_yaml(tree, '')) + '\n')
        sys.stdout.write('KO\n' if tree is None else 'OK\n')
        sys.stdout.flush()


if __name__ == '__main__':
    sys.exit(main())
